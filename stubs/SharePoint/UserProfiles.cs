// Stands in for SharePoint Server 2010's user profile service (Microsoft.Office.Server.UserProfiles, Microsoft.SharePoint.Taxonomy).
// The profiles are read from the site's App_Data/UserProfiles.xml: a <Profile Account="login"> for each person, an element
// for each value of a property (repeated for a multi-valued one).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileManager
    {
        /// <summary>
        /// The service context is ignored here, whereas SharePoint uses it to reach the profile
        /// service of that context.
        /// </summary>
        public UserProfileManager(SPServiceContext serviceContext)
        {
        }

        internal IEnumerable<UserProfile> Profiles
        {
            get
            {
                XDocument document = XDocument.Load(HostingEnvironment.MapPath("~/App_Data/UserProfiles.xml"));
                return document.Root.Elements("Profile").Select(profile => new UserProfile(profile));
            }
        }

        public UserProfile GetUserProfile(string accountName)
        {
            // An unknown account makes Single throw InvalidOperationException here, whereas
            // SharePoint throws UserNotFoundException.
            return Profiles.Single(profile => profile.Account == accountName);
        }
    }

    public class UserProfile
    {
        private readonly XElement _profile;

        internal UserProfile(XElement profile)
        {
            _profile = profile;
        }

        internal string Account
        {
            get { return (string)_profile.Attribute("Account"); }
        }

        internal string[] Values(string propertyName)
        {
            return _profile.Elements(propertyName).Select(value => value.Value).ToArray();
        }

        public UserProfileValueCollection this[string propertyName]
        {
            get { return new UserProfileValueCollection(Values(propertyName)); }
        }
    }

    public class UserProfileValueCollection
    {
        private readonly string[] _values;

        internal UserProfileValueCollection(string[] values)
        {
            _values = values;
        }

        public object Value
        {
            get { return _values.FirstOrDefault(); }
        }

        public Term[] GetTaxonomyTerms()
        {
            return _values.Select(value => new Term { Name = value }).ToArray();
        }
    }
}

namespace Microsoft.SharePoint.Taxonomy
{
    public class Term
    {
        public string Name { get; internal set; }
    }
}
