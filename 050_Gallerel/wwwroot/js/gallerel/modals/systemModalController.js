// The systems picker (Modals/SystemModal): picks systems (api/Systems) for the page's manager (an article's
// systemsManager ...), as pickerModalController (ModalManager.js) does.
gallerelApp.controller('systemModalController', pickerModalController('api/Systems', 'SystemId'));
