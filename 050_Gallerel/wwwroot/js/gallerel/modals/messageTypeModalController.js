// The message types picker (Modals/MessageTypeModal, on the stylesheet's page): picks message types (api/MessageTypes)
// for the page's messageTypesManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('messageTypeModalController', pickerModalController('api/MessageTypes', 'MessageTypeId'));
