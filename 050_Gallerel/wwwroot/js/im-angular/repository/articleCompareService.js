// articleCompareService: the difference of two texts of a document (jsdiff, the user bundle's Diff) as HTML for the
// history's revision modal and the Article Compare modal: removed parts (in before, not in after) in <del>, added ones
// in <ins>, by lines, words or characters, whitespace ignored on request; with the number of changes.
gallerelApp.factory('articleCompareService', [function () {
    function escape(text) { return text.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;'); }
    return {
        diff: function (before, after, mode, ignoreWhitespace) {
            var a = before || '', b = after || '', parts;
            if (mode === 'chars') parts = Diff.diffChars(a, b);
            else if (mode === 'words') parts = ignoreWhitespace ? Diff.diffWords(a, b) : Diff.diffWordsWithSpace(a, b);
            else parts = Diff.diffLines(a, b, { ignoreWhitespace: !!ignoreWhitespace });
            var changes = parts.filter(function (part) { return part.added || part.removed; });
            return {
                identical: changes.length === 0,
                changes: changes.length,
                html: parts.map(function (part) {
                    var tag = part.added ? 'ins' : part.removed ? 'del' : null;
                    return tag ? '<' + tag + ' class="diff-change">' + escape(part.value) + '</' + tag + '>' : escape(part.value);
                }).join('')
            };
        }
    };
}]);
