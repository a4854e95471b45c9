using Gallerel.Libraries.Models.Generic.Base.Abstract;

namespace Gallerel.Libraries.Models.Generic.Base.Windows
{
    [System.Serializable]
    public sealed class DomainUser : BaseString
    {
        private const string DOMAIN_SPLIT = "\\";

        public DomainUser()
        {
            this._value = null;
        }

        public DomainUser(string domainUser)
        {
            this._value = domainUser;
        }

        public static implicit operator DomainUser(string domainUser)
        {
            // A null string converts to a null reference, not to a DomainUser holding null.
            if (domainUser == null)
            {
                return null;
            }

            return new DomainUser(domainUser);
        }

        public static implicit operator string(DomainUser domainUser)
        {
            return domainUser?._value;
        }

        public override string ToString()
        {
            return this._value;
        }

        public string GetDomain()
        {
            var returnValue = string.Empty;
            // Without a backslash the domain is empty. With several backslashes, only the text
            // before the first one is returned, so a\b\c gives domain a. Both getters throw
            // NullReferenceException when _value is null, because IndexOf runs on it directly.
            if (this._value.IndexOf(DOMAIN_SPLIT) != -1)
            {
                var split = this._value.Split(DOMAIN_SPLIT[0]);
                returnValue = split[0];
            }

            return returnValue;
        }

        public string GetUser()
        {
            var returnValue = string.Empty;
            // With several backslashes only the second segment is the user, so a\b\c gives b.
            // Without any backslash, the whole value is the user.
            if (this._value.IndexOf(DOMAIN_SPLIT) != -1)
            {
                var split = this._value.Split(DOMAIN_SPLIT[0]);
                returnValue = split[1];
            }
            else
            {
                returnValue = this._value;
            }

            return returnValue;
        }
    }
}
