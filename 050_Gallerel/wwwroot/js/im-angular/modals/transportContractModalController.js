// The transport contracts editor (Modals/TransportContractModal, on the service's page): the service's transport
// contracts for its transportContractsManager, each with its Name, End Points and Message Types, as
// listEditorModalController (ModalManager.js) edits them.
gallerelApp.controller('transportContractModalController', listEditorModalController({ Name: '', EndPoints: [], MessageTypes: [] }, 'Name',
    { EndPoints: ['api/EndPoints', 'EndPointId'], MessageTypes: ['api/MessageTypes', 'MessageTypeId'] }));
