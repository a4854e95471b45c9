// The C4 Diagram Set picker (Modals/C4DiagramSetsModal, the role page's C4 Diagram Sets Edit): the views picker of
// logViewModalController.js over api/C4DiagramSets, the restricted sets too (a role may be granted any set).
gallerelApp.controller('c4DiagramSetsModalController', viewsModalController('api/C4DiagramSets', 'C4DiagramSetId', { includeRestricted: true }));
