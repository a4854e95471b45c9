// The end points picker (Modals/EndPointModal): picks end points (api/EndPoints) for the page's manager (an article's
// endPointsManager ...), as pickerModalController (ModalManager.js) does.
gallerelApp.controller('endPointModalController', pickerModalController('api/EndPoints', 'EndPointId'));
