// The custom fields picker (Modals/CustomFieldModal): picks custom fields (api/CustomFields) for the page's
// customFieldsManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('customFieldModalController', pickerModalController('api/CustomFields', 'CustomFieldId'));
