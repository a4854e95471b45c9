// The Monitor View picker (Modals/MonitorViewModal): the views picker of logViewModalController.js over api/MonitorViews.
gallerelApp.controller('monitorViewModalController', viewsModalController('api/MonitorViews', 'MonitorViewId'));
