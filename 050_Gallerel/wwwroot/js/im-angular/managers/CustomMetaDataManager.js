// The custom metadata card of an item's edit page (the article, BPM and C4 diagram editors): the page makes
// new CustomMetaDataManager(route, repositoryType), whose editor (Repository/CustomMetaDatas/_EditorDynamic,
// customMetaDataEditorController) loads the Custom Metadata that apply to the item's type from <route>/CustomMetaDatas
// (api/Articles/CustomMetaDatas ...), and sets repositoryItem to the item it edits: the editor shows and changes the
// item's CustomMetaDatas, which the page's Save sends with the item.
gallerelApp.factory('CustomMetaDataManager', ['webApiService', function (webApiService) {
    function CustomMetaDataManager(route, repositoryType) {
        this.route = route;
        this.repositoryTypeBit = repositoryType;
        this.showCard = true;
        this.apiCalls = webApiService.connection();
    }
    CustomMetaDataManager.prototype.load = function () {
        return webApiService.get(this.route + '/CustomMetaDatas', null, this.apiCalls).then(function (result) { return result.items; });
    };
    return CustomMetaDataManager;
}]);
