// webApiService: calls the web client's API routes (api/... passed on to the Web API, localapi/... answered by the
// web client), which answer in Collection+JSON, and gives back the items' data, the pagination and the headers. A
// call keeps its state and error message on a connection ({state, message}) that the view shows, and a failed one its
// HTTP status.
gallerelApp.factory('webApiService', ['$http', '$q', function ($http, $q) {
    function connection() {
        return { state: enumState.Idle, message: null, enumState: enumState };
    }

    function call(request, conn) {
        conn = conn || connection();
        conn.state = enumState.Loading;
        conn.message = null;
        request.url = webClientBaseUrl + request.url;
        return $http(request).then(function (response) {
            conn.state = enumState.Done;
            var collection = (response.data && response.data.Collection) || {};
            return {
                items: (collection.Items || []).map(function (item) { return item.Data; }),
                pagination: collection.Pagination || {},
                headers: response.headers
            };
        }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            conn.state = enumState.Error;
            conn.status = response.status;
            conn.message = error && error.Message ? error.Message : 'The call failed (' + response.status + ')';
            return $q.reject(conn.message);
        });
    }

    return {
        connection: connection,
        get: function (url, params, conn) { return call({ method: 'GET', url: url, params: params }, conn); },
        post: function (url, data, conn) { return call({ method: 'POST', url: url, data: data }, conn); },
        put: function (url, data, conn) { return call({ method: 'PUT', url: url, data: data }, conn); },
        patch: function (url, data, conn) { return call({ method: 'PATCH', url: url, data: data }, conn); },
        remove: function (url, conn) { return call({ method: 'DELETE', url: url }, conn); }
    };
}]);
