// The custom metadata card of an item's edit page (the article, BPM and C4 diagram editors): the page makes
// new CustomMetaDataManager(route, repositoryType), whose editor (Repository/CustomMetaDatas/_EditorDynamic,
// customMetaDataEditorController) loads the Custom Metadata that apply to the item's type from <route>/CustomMetaDatas
// (api/Articles/CustomMetaDatas ...), and sets repositoryItem to the item it edits: the editor shows and changes the
// item's CustomMetaDatas, which the page's Save sends with the item. The card's Edit and Preview tabs (Bootstrap's
// tabs show them) call showCustomMetaDataEdit / showCustomMetaDataPreview(tab, name), which note the tab showing
// (previewing); the image and file fields choose their asset in the page's image picker modal, cmdImagePicker.
gallerelApp.factory('CustomMetaDataManager', ['webApiService', function (webApiService) {
    function CustomMetaDataManager(route, repositoryType) {
        this.route = route;
        this.repositoryTypeBit = repositoryType;
        this.showCard = true;
        this.apiCalls = webApiService.connection();
        this.cmdImagePicker = new ModalManager();
        this.previewing = false;
    }
    CustomMetaDataManager.prototype.showCustomMetaDataEdit = function () { this.previewing = false; };
    CustomMetaDataManager.prototype.showCustomMetaDataPreview = function () { this.previewing = true; };
    CustomMetaDataManager.prototype.load = function () {
        return webApiService.get(this.route + '/CustomMetaDatas', null, this.apiCalls).then(function (result) { return result.items; });
    };
    return CustomMetaDataManager;
}]);
