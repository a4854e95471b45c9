// A set's exports (the Export dropdown and Admin/C4DiagramSetDetail's ExportDiagramSetZipModal): c4DiagramExport.attach
// (scope) gives a set's page its calls. Mermaid, DSL, PlantUML and Draw.io download the set's ZIP that the Web API
// writes (api/C4DiagramSets/{id}/export/{format}.zip); SVGs and PNGs open the modal on the set's diagrams, sortable and
// all or some checked, and Export ZIP has Mermaid draw each checked diagram's markup (api/C4Diagrams/{id}/mermaid), a
// PNG through a canvas, and downloads them in one ZIP (JSZip).
gallerelApp.factory('c4DiagramExport', ['$window', '$http', '$q', 'webApiService', function ($window, $http, $q, webApiService) {
    var names = { svg: 'SVG', png: 'PNG' };

    // An SVG drawing as a PNG, at the size of its viewBox.
    function toPng(svg) {
        var box = /viewBox="[-\d.]+ [-\d.]+ ([\d.]+) ([\d.]+)"/.exec(svg) || [0, 800, 600];
        return $q(function (resolve, reject) {
            var image = new Image();
            image.onload = function () {
                var canvas = document.createElement('canvas');
                canvas.width = Math.ceil(box[1]);
                canvas.height = Math.ceil(box[2]);
                var context = canvas.getContext('2d');
                context.fillStyle = '#fff';
                context.fillRect(0, 0, canvas.width, canvas.height);
                context.drawImage(image, 0, 0, canvas.width, canvas.height);
                canvas.toBlob(resolve, 'image/png');
            };
            image.onerror = reject;
            image.src = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(svg);
        });
    }

    function download(blob, name) {
        var link = document.createElement('a');
        link.href = URL.createObjectURL(blob);
        link.download = name;
        document.body.appendChild(link);
        link.click();
        link.remove();
    }

    return {
        attach: function ($scope) {
            $scope.exportSetZipModal = new ModalHandle();
            $scope.exportAllAsZip = function (format) {
                $window.location.href = webClientBaseUrl + 'api/C4DiagramSets/' + $scope.fixedSetId + '/export/' + format + '.zip';
            };

            $scope.openExportZipModal = function (format) {
                $scope.exportZipFormat = format;
                $scope.exportZipInProgress = false;
                return webApiService.get('api/C4Diagrams', { c4DiagramSetId: $scope.fixedSetId, numberOfItems: -1, page: 1 }, $scope.apiCalls).then(function (result) {
                    $scope.exportZipDiagrams = result.items;
                    $scope.toggleSelectAllExportZip(true);
                    $scope.exportSetZipModal.open();
                });
            };
            $scope.getExportZipFormatDisplayName = function () { return names[$scope.exportZipFormat]; };
            $scope.cancelExportZip = function () { $scope.exportSetZipModal.close(); };

            $scope.exportZipSortField = 'Name';
            $scope.exportZipSortAsc = true;
            $scope.setExportZipSort = function (field) {
                $scope.exportZipSortAsc = $scope.exportZipSortField === field ? !$scope.exportZipSortAsc : true;
                $scope.exportZipSortField = field;
            };
            $scope.getExportZipSortCaret = function (field) { return $scope.exportZipSortField === field ? ($scope.exportZipSortAsc ? 'fas fa-caret-up' : 'fas fa-caret-down') : ''; };

            function checked() { return ($scope.exportZipDiagrams || []).filter(function (d) { return $scope.exportZipSelection[d.C4DiagramId]; }); }
            $scope.getExportZipSelectedCount = function () { return checked().length; };
            $scope.isExportZipAllSelected = function () { return !!$scope.exportZipDiagrams && $scope.exportZipDiagrams.length > 0 && checked().length === $scope.exportZipDiagrams.length; };
            $scope.toggleSelectAllExportZip = function (on) {
                $scope.exportZipSelection = {};
                $scope.exportZipDiagrams.forEach(function (d) { $scope.exportZipSelection[d.C4DiagramId] = on; });
            };

            $scope.confirmExportZip = function () {
                var diagrams = checked(), format = $scope.exportZipFormat, zip = new JSZip();
                $scope.exportZipInProgress = true;
                $scope.exportZipDone = 0;
                $scope.exportZipTotal = diagrams.length;
                // One after the other, as the progress line counts them.
                var done = diagrams.reduce(function (previous, diagram) {
                    return previous.then(function () {
                        return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + diagram.C4DiagramId + '/mermaid', { responseType: 'text' });
                    }).then(function (response) {
                        return mermaid.render('c4-export-' + diagram.C4DiagramId, response.data);
                    }).then(function (drawn) {
                        return format === 'png' ? toPng(drawn.svg) : drawn.svg;
                    }).then(function (file) {
                        zip.file(diagram.Name.replace(/[\\/:*?"<>|]/g, '_') + '.' + format, file);
                        $scope.exportZipDone++;
                    });
                }, $q.resolve());
                return done.then(function () {
                    return zip.generateAsync({ type: 'blob' });
                }).then(function (blob) {
                    download(blob, ($scope.diagramSet ? $scope.diagramSet.Name : 'diagrams') + '-' + format + '.zip');
                    $scope.exportSetZipModal.close();
                })['finally'](function () { $scope.exportZipInProgress = false; });
            };
        }
    };
}]);
