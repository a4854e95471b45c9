// contentReplaceService: find and replace in the content of Articles, Snippets and Templates (api/ContentSearch/Replace,
// whose answers are plain JSON). preview(request) POSTs to .../Preview and gives its documents ready to show and pick
// from: each occurrence's key, place and text before and after (the matches marked), each document's keys, kind and
// address; apply(request) POSTs the chosen occurrences (request.Selections) and gives the outcome per document.
gallerelApp.factory('contentReplaceService', ['$http', '$q', function ($http, $q) {
    var kinds = [['Article', 'far fa-fw fa-file-lines'], ['Snippet', 'fas fa-fw fa-puzzle-piece'], ['Template', 'fas fa-fw fa-book']];

    function call(path, request) {
        return $http.post(webClientBaseUrl + 'api/ContentSearch/Replace' + path, request).then(function (response) { return response.data; }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            return $q.reject(error && error.Message ? error.Message : 'The call failed (' + response.status + ')');
        });
    }
    // The text as HTML, its highlighted ranges marked.
    function marked(text, ranges) {
        var html = '', at = 0;
        (ranges || []).forEach(function (range) {
            html += $('<i>').text(text.slice(at, range.Start)).html() + '<mark>' + $('<i>').text(text.substr(range.Start, range.Length)).html() + '</mark>';
            at = range.Start + range.Length;
        });
        return html + $('<i>').text((text || '').slice(at)).html();
    }
    function describe(doc) {
        var kind = kinds[doc.DocumentType] || kinds[0];
        doc.kindLabel = kind[0];
        doc.kindIcon = kind[1];
        doc.readerHref = webClientBaseUrl + 'Repository/ItemEdit?item=' + kind[0] + '&id=' + doc.ArticleId;
    }
    function place(match) { return (match.HeadingPath ? match.HeadingPath + ', ' : '') + 'line ' + match.Line; }

    return {
        preview: function (request) {
            return call('/Preview', request).then(function (preview) {
                preview.Documents.forEach(function (doc) {
                    describe(doc);
                    doc.keys = [];
                    doc.Fields.forEach(function (field) {
                        field.Occurrences.forEach(function (occurrence) {
                            occurrence.key = doc.ArticleId + '|' + occurrence.Id;
                            occurrence.location = place(occurrence);
                            occurrence.beforeHtml = marked(occurrence.Before, occurrence.BeforeHighlights);
                            occurrence.afterHtml = marked(occurrence.After, occurrence.AfterHighlights);
                            if (!doc.Refusal) doc.keys.push(occurrence.key);
                        });
                        field.ManualMatches.forEach(function (manual) {
                            manual.location = place(manual);
                            manual.html = marked(manual.Excerpt, manual.Highlights);
                            manual.editHref = doc.readerHref;
                        });
                    });
                });
                return preview;
            });
        },
        apply: function (request) {
            return call('', request).then(function (result) {
                result.Documents.forEach(describe);
                return result;
            });
        }
    };
}]);
