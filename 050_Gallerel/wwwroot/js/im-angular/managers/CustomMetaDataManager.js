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

// The custom metadata preview (Log/CustomMetaDatas) of an item the server wrote (a repository item's panel): init(id,
// type) reads the item from its route (api/Integrations/N ..., by its CustomMetaDataRepositoryTypes bit), whose
// CustomMetaDatas the preview lists.
gallerelApp.controller('customMetaDatasPreviewController', ['$scope', 'webApiService', function ($scope, webApiService) {
    var routes = { 1: 'Integrations', 2: 'Services', 4: 'MessageTypes', 8: 'EndPoints', 16: 'Systems', 32: 'Contracts', 64: 'Resources', 128: 'Articles', 256: 'BPMs' };
    $scope.init = function (id, type) {
        webApiService.get('api/' + routes[type] + '/' + id).then(function (result) { $scope.item = result.items[0]; });
    };
}]);
