// The contracts picker (Modals/ContractModal): picks contracts (api/Contracts) for the page's contractsManager, as
// pickerModalController (ModalManager.js) does.
gallerelApp.controller('contractModalController', pickerModalController('api/Contracts', 'ContractId'));
