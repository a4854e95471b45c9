// The Windows AD groups picker (Modals/ActiveDirectoryGroupModal, on the role page with Windows sign-in and AD groups on):
// picks groups (api/ActiveDirectoryGroups) for the page's activeDirectoryGroupsManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('activeDirectoryGroupModalController', pickerModalController('api/ActiveDirectoryGroups', 'ActiveDirectoryGroupId'));
