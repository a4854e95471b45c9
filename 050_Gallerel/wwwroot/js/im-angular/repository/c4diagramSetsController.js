// Diagram Sets (/Repository/C4DiagramSets): the page's scope. Its list (Admin/Repository/C4DiagramSetsPartial) and
// the create-set modal are not in the tree, so it binds nothing more.
gallerelApp.controller('c4diagramSetsController', ['$scope', function ($scope) {
}]);
