// The services picker (Modals/ServiceModal): picks services (api/Services) for the page's manager (the integration's
// serviceManager), as pickerModalController (ModalManager.js) does.
gallerelApp.controller('serviceModalController', pickerModalController('api/Services', 'ServiceId'));
