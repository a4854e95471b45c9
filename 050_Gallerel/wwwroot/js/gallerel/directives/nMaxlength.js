// The edit forms' validators. Each sets its error on the input's ngModel (the form's $invalid then stops Save):
// n-maxlength="256" (nMaxlength: at most that many characters), n-pattern="expr" (nPattern: the value matches the
// scope's RegExp), n-in-use="expr" (inUse: the scope's check, a function of the value that answers, or promises,
// whether another item already has it; asked once the user changed the value, pending while asked), n-unique="expr"
// (unique: false while the expression is), n-domain-user-validator (domainUser: Domain\UserName). n-maxlength-text and
// n-pattern-text, and the in-use and domain user errors, show their message under the input; an empty value is left to
// `required`.
function nFeedback(scope, element, ngModel, key, text) {
    var message = angular.element('<div class="invalid-feedback d-block ng-hide"></div>').text(text);
    element.after(message);
    scope.$watch(function () { return !!ngModel.$error[key]; }, function (invalid) { message.toggleClass('ng-hide', !invalid); });
}

function nEmpty(value) { return value == null || value === ''; }

gallerelApp.directive('nMaxlength', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            var max = parseInt(attrs.nMaxlength, 10);
            ngModel.$validators.nMaxlength = function (value) { return nEmpty(value) || String(value).length <= max; };
            if (attrs.nMaxlengthText) nFeedback(scope, element, ngModel, 'nMaxlength', attrs.nMaxlengthText);
        }
    };
});

gallerelApp.directive('nPattern', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            ngModel.$validators.nPattern = function (value) {
                var pattern = scope.$eval(attrs.nPattern);
                if (angular.isString(pattern)) pattern = new RegExp(pattern);
                return nEmpty(value) || !pattern || pattern.test(value);
            };
            scope.$watch(attrs.nPattern, function () { ngModel.$validate(); });
            if (attrs.nPatternText) nFeedback(scope, element, ngModel, 'nPattern', attrs.nPatternText);
        }
    };
});

gallerelApp.directive('nInUse', ['$q', function ($q) {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            ngModel.$asyncValidators.inUse = function (value) {
                var check = scope.$eval(attrs.nInUse);
                if (nEmpty(value) || ngModel.$pristine || !angular.isFunction(check)) return $q.resolve();
                return $q.when(check(value)).then(function (inUse) { if (inUse) return $q.reject(); }, angular.noop);
            };
            nFeedback(scope, element, ngModel, 'inUse', 'This is already in use');
        }
    };
}]);

gallerelApp.directive('nUnique', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            scope.$watch(attrs.nUnique, function (unique) { ngModel.$setValidity('unique', !!unique); });
        }
    };
});

gallerelApp.directive('nDomainUserValidator', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            ngModel.$validators.domainUser = function (value) { return nEmpty(value) || /^[^\\\/\s]+\\[^\\\/]+$/.test(value); };
            nFeedback(scope, element, ngModel, 'domainUser', 'Enter the user as Domain\\UserName');
        }
    };
});

// A page's n-in-use check over a Web API route's IsNameAvailable (or IsSlugAvailable ...): nameInUse('api/Roles',
// function () { return the item's id, none when new }[, 'slug']) answers whether another item has the value.
gallerelApp.factory('nameInUse', ['webApiService', function (webApiService) {
    return function (route, id, field) {
        field = field || 'name';
        return function (value) {
            var query = {};
            query[field] = value;
            var current = id();
            return webApiService.get(route + (current != null ? '/' + current : '') + '/Is' + field.charAt(0).toUpperCase() + field.slice(1) + 'Available', query)
                .then(function (result) { return result.items[0] === false; });
        };
    };
}]);
