// The resources modal (Modals/ResourceModal, EditModalResources): picks resources (api/Resources) for the page's
// manager (the service's and the article's resourcesManager), as pickerModalController (ModalManager.js) does.
gallerelApp.controller('resourceModalController', pickerModalController('api/Resources', 'ResourceId'));
