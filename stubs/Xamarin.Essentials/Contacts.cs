// Stands in for Xamarin.Essentials' Contacts: the contact the user picks comes from
// ZALLANIX_CONTACT as `Given Name <address>`; unset means the user cancelled.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ContactEmail
    {
        internal ContactEmail(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; }
    }

    /// <summary>
    /// Only GivenName and Emails are carried, whereas Essentials' Contact also has the other name
    /// parts, DisplayName, Id and Phones.
    /// </summary>
    public class Contact
    {
        public string GivenName { get; internal set; }

        public List<ContactEmail> Emails { get; } = new List<ContactEmail>();
    }

    public static class Contacts
    {
        public static Task<Contact> PickContactAsync()
        {
            string picked = Environment.GetEnvironmentVariable("ZALLANIX_CONTACT");
            if (string.IsNullOrWhiteSpace(picked))
                return Task.FromResult<Contact>(null);

            var contact = new Contact();
            int open = picked.IndexOf('<');
            if (open < 0)
            {
                contact.GivenName = picked.Trim();
            }
            else
            {
                contact.GivenName = picked.Substring(0, open).Trim();
                contact.Emails.Add(new ContactEmail(picked.Substring(open + 1).TrimEnd().TrimEnd('>').Trim()));
            }
            return Task.FromResult(contact);
        }
    }
}
