// The alarm plugins modal (Modals/AlarmPluginModal, on the monitor view's page): picks alarm plugins (api/Alarms) for
// the page's alarmPluginsManager, as pickerModalController (ModalManager.js) does.
gallerelApp.controller('alarmPluginModalController', pickerModalController('api/Alarms', 'AlarmId'));
