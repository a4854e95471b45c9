// Log Database Update Guide (/Admin/LogDatabasesUpdateGuide): the five steps of updating the log databases. 1 and 5
// stop and start the Logging and Monitoring Services (their maintenance mode, api/Status/Service/{name}/Maintenance;
// each one's name, account and state from api/Status/Service/{name}/Information), 2 and 4 set and unset read-only on
// the archive databases (api/LogDatabases/SetReadOnly, UnsetReadOnly), 3 builds the SqlPackage commands that publish
// the Logging Service's dacpac (its version from api/LogDatabases/GetDacPacFileVersion) to the active database and to
// each archive database older than it (each database's installed Version from api/LogDatabases).
gallerelApp.controller('logDatabasesUpdateGuideController', ['$scope', '$q', 'webApiService', function ($scope, $q, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.settings = { dacpacPath: '', UseIntegratedSecurity: true, Username: '', Password: '', IgnoreScriptDatabaseOptions: false };
    $scope.sqlPackageParams = { SourceEncryptConnection: false, SourceTrustServerCertificate: false, TargetEncryptConnection: false, TargetTrustServerCertificate: false };
    $scope.readOnlyResult = {};
    $scope.readOnlyResult2 = {};
    $scope.archivedLogDatabases = [];
    $scope.archivedLogDatabasesToUpdate = [];
    $scope.activeLogDatabaseCommandHtml = $scope.archivedLogDatabasesCommandHtml = '';
    var services = ['LoggingService', 'MonitoringService'], stepDone = {}, busy = false;

    function loadService(name) {
        return $q.all([webApiService.get('api/Status/Service/' + name + '/Information', null, $scope.apiCalls),
            webApiService.get('api/Status/Service/' + name + '/Maintenance', null, $scope.apiCalls)]).then(function (results) {
            var service = results[0].items[0] || {};
            service.ServiceStatus = !service.IsAlive ? 'Offline' : results[1].items[0] === true ? 'Stopped' : 'Running';
            $scope[name] = service;
        });
    }

    $scope.Init = function () {
        services.forEach(loadService);
        $q.all([webApiService.get('api/LogDatabases', { numberOfItems: 1000, page: 1 }, $scope.apiCalls),
            webApiService.get('api/LogDatabases/GetDacPacFileVersion', null, $scope.apiCalls)]).then(function (results) {
            var version = results[1].items[0];
            $scope.dacPacVersion = version && typeof version === 'object' ? [version.Major, version.Minor, version.Build].filter(function (n) { return n >= 0; }).join('.') : version;
            $scope.logDatabases = results[0].items;
            $scope.activeLogDatabase = $scope.logDatabases.filter(function (db) { return db.IsActive; })[0];
            $scope.archivedLogDatabases = $scope.logDatabases.filter(function (db) { return !db.IsActive; });
            $scope.archivedLogDatabasesToUpdate = $scope.archivedLogDatabases.filter(needsUpdate);
        });
    };

    $scope.installedVersion = function (db) {
        var property = ((db && db.DatabaseProperties) || []).filter(function (p) { return p.Key === 'Version'; })[0];
        return property && property.Value;
    };

    function older(a, b) {
        var x = String(a).split('.').map(Number), y = String(b).split('.').map(Number);
        for (var i = 0; i < Math.max(x.length, y.length); i++) if ((x[i] || 0) !== (y[i] || 0)) return (x[i] || 0) < (y[i] || 0);
        return false;
    }

    // A database whose version is unknown is updated too.
    function needsUpdate(db) {
        var installed = $scope.installedVersion(db);
        return !installed || !$scope.dacPacVersion || older(installed, $scope.dacPacVersion);
    }

    function command(db) {
        var s = $scope.settings, p = $scope.sqlPackageParams, folder = (s.dacpacPath || '').replace(/[\\\/]+$/, '');
        var parts = ['SqlPackage.exe /Action:Publish', '/SourceFile:"' + folder + '\\Gallerel.LogDatabase.dacpac"',
            '/TargetServerName:"' + db.Server + '"', '/TargetDatabaseName:"' + db.Database + '"'];
        if (!s.UseIntegratedSecurity) parts.push('/TargetUser:"' + (s.Username || '%userName%') + '"', '/TargetPassword:"' + (s.Password || '%password%') + '"');
        ['SourceEncryptConnection', 'SourceTrustServerCertificate', 'TargetEncryptConnection', 'TargetTrustServerCertificate'].forEach(function (name) { parts.push('/' + name + ':' + (p[name] ? 'True' : 'False')); });
        if (s.IgnoreScriptDatabaseOptions) parts.push('/p:ScriptDatabaseOptions=False');
        return parts.join(' ');
    }

    var escape = function (text) { return text.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;'); };
    $scope.$watch(function () { return [$scope.settings, $scope.sqlPackageParams, $scope.activeLogDatabase, $scope.archivedLogDatabasesToUpdate]; }, function () {
        var active = $scope.activeLogDatabase;
        $scope.activeLogDatabaseCommand = active && needsUpdate(active) ? command(active) : '';
        $scope.archivedLogDatabasesCommand = $scope.archivedLogDatabasesToUpdate.map(command).join('\n');
        $scope.activeLogDatabaseCommandHtml = escape($scope.activeLogDatabaseCommand);
        $scope.archivedLogDatabasesCommandHtml = escape($scope.archivedLogDatabasesCommand).replace(/\n/g, '<br />');
    }, true);

    function copy(text) { if (navigator.clipboard) navigator.clipboard.writeText(text); }
    $scope.copyActiveCommand = function () { copy($scope.activeLogDatabaseCommand); };
    $scope.copyArchivedCommand = function () { copy($scope.archivedLogDatabasesCommand); };

    $scope.getServiceStatus = function (status) {
        var badge = { Running: 'badge-success', Stopped: 'badge-warning', Offline: 'badge-danger' }[status];
        return badge ? '<span class="badge ' + badge + '">' + status + '</span>' : '<span class="badge badge-secondary">Unknown</span>';
    };

    function maintenance(on) {
        busy = true;
        return $q.all(services.map(function (name) {
            return webApiService.put('api/Status/Service/' + name + '/Maintenance?enableMaintenance=' + on, null, $scope.apiCalls);
        })).finally(function () {
            busy = false;
            return $q.all(services.map(loadService));
        });
    }
    var allAre = function (status) { return services.every(function (name) { return $scope[name] && $scope[name].ServiceStatus === status; }); };
    $scope.stopButtonDisabled = function () { return busy || allAre('Stopped'); };
    $scope.startButtonDisabled = function () { return busy || allAre('Running'); };
    $scope.stopServices = function () {
        $scope.stopServiceError = null;
        maintenance(true).then(function () { stepDone[1] = true; }, function (message) { $scope.stopServiceError = message || 'failed'; });
    };
    $scope.startServices = function () {
        $scope.startServiceError = null;
        maintenance(false).catch(function (message) { $scope.startServiceError = message || 'failed'; });
    };

    function readOnly(route, result, step) {
        result.loading = true;
        result.success = result.error = null;
        webApiService.put('api/LogDatabases/' + route, null, $scope.apiCalls).then(function () { result.success = stepDone[step] = true; },
            function (message) { result.error = message || 'failed'; }).finally(function () { result.loading = false; });
    }
    $scope.setReadOnly = function () { readOnly('SetReadOnly', $scope.readOnlyResult, 2); };
    $scope.setReadOnlyOff = function () { readOnly('UnsetReadOnly', $scope.readOnlyResult2, 4); };

    // A step's Next opens the following step once the step is done (step 1 also when the services were stopped
    // before; step 3, the commands, is run outside).
    $scope.canClickNextStep = function (step) { return step === 3 || !!stepDone[step] || (step === 1 && allAre('Stopped')); };
    $scope.clickNextStep = function (step) {
        $('#collapse_Step' + step).collapse('hide');
        $('#collapse_Step' + (step + 1)).collapse('show');
    };
}]);
