// The log status codes editor (Modals/LogStatusCodesModal, on the log agent's page): the agent's log status codes for
// its logStatusCodesManager (its status number, type, description and address), as listEditorModalController
// (ModalManager.js) edits them.
gallerelApp.controller('logStatusCodesModalController', listEditorModalController({ LogStatus: null, LogStatusCodeType: 0, Description: '', URL: '' }, 'LogStatus'));
