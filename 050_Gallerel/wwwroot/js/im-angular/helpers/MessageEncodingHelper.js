// The message encodings (MessageEncodingType) by their display names: the messageEncodingName filter shows a message
// type's or end point's encoding.
gallerelApp.filter('messageEncodingName', function () {
    var names = { 0: 'None (Binary)', 1: 'UTF-8 (without BOM)', 2: 'UTF-8 (with BOM)', 3: 'UTF-16 (without BOM)', 4: 'UTF-16 (with BOM)', 5: 'ASCII', 6: 'Windows-1252', 7: 'ISO-8859-1', 8: 'EBCDIC (IBM037)', 9: 'MIME Mail to Text', 10: 'Base64 Encode', 11: 'Base64 Decode into UTF-8 (without BOM)', 12: 'Base64 Decode into UTF-8 (with BOM)', 13: 'Base64 Decode into UTF-16 (without BOM)', 14: 'Base64 Decode into UTF-16 (with BOM)', 15: 'Base64 Decode into ASCII', 16: 'Base64 Decode into Windows-1252', 17: 'Base64 Decode into ISO-8859-1', 18: 'Base64 Decode into EBCDIC (IBM037)' };
    return function (type) { return type == null ? '' : (names[type] || String(type)); };
});
