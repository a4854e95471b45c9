// splitEditorInserts(scope, kind, html, insert): what the page's pickers (the scope's articleLinkPickerManager,
// snippetPickerManager, imagePickerManager, iconPickerManager) pick, as a document holds it, handed to insert: an article
// link ({nda}/slug), a snippet ({nds}/slug), an image ({ndi}/name), a file ({ndf}/name) or an icon
// ({ndx}/source/reference), as Markdown or, html, as HTML. kind: ArticleLink, Snippet, Image, File or Icon.
gallerelApp.factory('splitEditorInserts', ['sharedAssets', function (sharedAssets) {
    var sources = { fontawesome: 'fa', mermaid: 'mermaid', custom: 'custom' };
    return function (scope, kind, html, insert) {
        function link(text, href) { return html ? '<a href="' + href + '">' + text + '</a>' : '[' + text + '](' + href + ')'; }
        ({
            ArticleLink: function () { scope.articleLinkPickerManager.open({ documentType: 0, select: function (article, text) { insert(link(text || article.Title, '{nda}/' + article.Slug)); } }); },
            Snippet: function () { scope.snippetPickerManager.open({ documentType: 1, select: function (snippet) { insert('{nds}/' + snippet.Slug); } }); },
            Image: function () {
                scope.imagePickerManager.open({
                    select: function (image, choice) { var reference = sharedAssets.reference('image', image.Name); insert(html ? '<img src="' + reference + '" alt="' + choice.altText + '" />' : '![' + choice.altText + '](' + reference + ')'); }
                });
            },
            File: function () { scope.imagePickerManager.open({ mode: 'file', select: function (file, choice) { insert(link(choice.displayText, sharedAssets.reference('file', file.Name))); } }); },
            Icon: function () {
                scope.iconPickerManager.open(null, function (icon) {
                    var reference = icon.iconSource === 'fontawesome' ? icon.iconReference.replace(/ /g, '/') : icon.iconReference.replace(/^icons\/mermaid\/|\.svg$/g, '');
                    insert('{ndx}/' + sources[icon.iconSource] + '/' + reference);
                });
            }
        })[kind]();
    };
}]);

// n-split-editor (Parts/SplitEditor): its textarea's ng-model text in CodeMirror, in the mode of the editor type
// (markdown, html, xml; others plain), read only while its read-only expression holds. Its scope is a child of the one
// it stands in, which it names `parent` (the views bind parent.article.Content ...). The toolbar's insert(kind) puts
// what the page's pickers pick at the cursor (splitEditorInserts).
gallerelApp.directive('nSplitEditor', ['splitEditorInserts', function (splitEditorInserts) {
    var modes = { markdown: 'markdown', html: { name: 'xml', htmlMode: true }, xml: 'xml' };
    return {
        restrict: 'A',
        scope: true,
        link: function (scope, element, attrs) {
            scope.parent = scope.$parent;
            var textarea = element.children('textarea'), ngModel = textarea.controller('ngModel');
            var editor = CodeMirror.fromTextArea(textarea[0], { lineNumbers: true, lineWrapping: true });
            attrs.$observe('nSplitEditor', function (type) { scope.html = type === 'html'; editor.setOption('mode', modes[type] || null); });
            scope.$watch(attrs.readOnly, function (value) { scope.readOnly = !!value; editor.setOption('readOnly', !!value); });
            ngModel.$render = function () { editor.setValue(ngModel.$viewValue || ''); };
            editor.on('change', function () {
                var value = editor.getValue();
                if (value !== (ngModel.$viewValue || '')) scope.$evalAsync(function () { ngModel.$setViewValue(value); });
            });
            // CodeMirror measures its text once it is on screen.
            scope.$watch(function () { return editor.getWrapperElement().offsetHeight; }, function (height) { if (height) editor.refresh(); });
            element.closest('.modal').on('shown.bs.modal', function () { editor.refresh(); });
            scope.insert = function (kind) { splitEditorInserts(scope, kind, scope.html, function (text) { editor.replaceSelection(text); }); };
        }
    };
}]);

// SplitEditorManager: the manager of a page's split editor modal (Modals/SplitEditorModal, which names it with setId, as
// a ModalHandle) and the JSManager of its split editors: a split editor's expand button opens it with
// open(scope, model, type) on the text `model` names on the editor's scope, titled with the page's `title` expression
// (splitEditor.title), in a larger split editor of that type; Confirm puts the text back.
// $scope.splitEditorManager = new SplitEditorManager($scope, 'article.Title').
function SplitEditorManager($scope, title) { ModalHandle.call(this); this.page = $scope; this.title = title; }
SplitEditorManager.prototype = Object.create(ModalHandle.prototype);
SplitEditorManager.prototype.open = function (scope, model, type) {
    angular.extend(this, { scope: scope, model: model, type: type, text: scope.$eval(model) });
    this.page.splitEditor = { title: this.page.$eval(this.title) };
    ModalHandle.prototype.open.call(this);
};
SplitEditorManager.prototype.confirm = function () {
    this.scope.$eval(this.model + ' = text', { text: this.text });
    this.close();
};
