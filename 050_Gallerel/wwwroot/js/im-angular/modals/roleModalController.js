// Role modal (Modals/RoleModal): picks roles (api/Roles) for the page's manager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('roleModalController', pickerModalController('api/Roles', 'RoleId'));
