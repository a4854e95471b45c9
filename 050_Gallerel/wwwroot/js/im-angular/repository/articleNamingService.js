// articleNamingService: a document's slug from its title (lowercase letters, numbers and hyphens, the editors' slug
// pattern), and the editors' Title and Slug changes: while a new document's slug was not typed in, it follows the title.
gallerelApp.factory('articleNamingService', [function () {
    function slug(title) {
        return String(title || '').toLowerCase().replace(/[^a-z0-9]+/g, '-').replace(/^-+|-+$/g, '');
    }
    return {
        slug: slug,
        // Puts onTitleChanged, onSlugChanged and the slug's pattern (articleSlugPattern) on the editor's scope, for its document in scope.article; isNew()
        // tells whether the document is not saved yet.
        follow: function ($scope, isNew) {
            var typed = false;
            $scope.articleSlugPattern = /^[a-z0-9-]+$/;
            $scope.onTitleChanged = function () { if (isNew() && !typed) $scope.article.Slug = slug($scope.article.Title); };
            $scope.onSlugChanged = function () { typed = true; };
        }
    };
}]);
