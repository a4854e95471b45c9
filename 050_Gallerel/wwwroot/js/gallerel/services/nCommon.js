// nCommon: the helpers the views call for dates (a DateTimeOffset from the Web API shown in local time, or as
// the time since then).
gallerelApp.factory('nCommon', function () {
    return {
        fromOffsetToLocalFormatted: function (value) {
            return value ? moment(value).format('YYYY-MM-DD HH:mm:ss') : '';
        },
        formatDurationHumanized: function (value) {
            return value ? moment(value).fromNow() : '';
        }
    };
});
