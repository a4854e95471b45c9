// The application modal (Modals/ApplicationModal, on the article editor): picks applications (api/Applications) for
// the page's applicationsManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('applicationModalController', pickerModalController('api/Applications', 'ApplicationId'));
