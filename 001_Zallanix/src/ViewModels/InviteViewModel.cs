/*
 * Composes and sends an email invitation. The constructor preloads the fixed subject and a message
 * template with a [Name] placeholder. ContactsCommand lets the user pick a device contact, putting
 * its given name into the template and its first email address into EmailTo. SendCommand validates
 * the fields and the placeholder, posts an InviteModel to the AddInvite endpoint, alerts the
 * outcome and goes back one page on success.
 */
using Zallanix.Helpers;
using VellaVex;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class InviteViewModel : BaseViewModel
    {
        /// <summary>
        /// Default subject; the constructor copies it into EmailSubject, which the user can then
        /// edit.
        /// </summary>
        private static string Subject = "Where Do You ZallaNix Invitation";

        string emailTo;
        public string EmailTo
        {
            get => emailTo;
            set 
            {
                if (emailTo == value)
                    return;

                emailTo = value;
                OnPropertyChanged("EmailTo");
            }
        }

        string emailSubject;
        public string EmailSubject
        {
            get => emailSubject;
            set
            {
                if (emailSubject == value)
                    return;

                emailSubject = value;
                OnPropertyChanged("EmailSubject");
            }
        }

        string emailMessage;
        public string EmailMessage
        {
            get => emailMessage;
            set
            {
                if (emailMessage == value)
                    return;

                emailMessage = value;
                OnPropertyChanged("EmailMessage");
            }
        }

        public Command SendCommand { get; }
        public Command ContactsCommand { get; }

        public InviteViewModel()
        {
            SendCommand = new Command(OnSendClicked);

            ContactsCommand = new Command(OnContactsClicked);

            // The template keeps the literal [Name] token, which OnSendClicked refuses to send
            // until it is replaced by picking a contact or editing the text.
            EmailMessage = "Hi [Name]," + Environment.NewLine +
            "I just discovered this new mobile phone app for runners[link to download app], that I thought you might like!  You can upload a photo during or after your run, pin a location on a map, and tell us Where you ZallaNix around the world!" + Environment.NewLine +
            Environment.NewLine +
            "It’s a great way to share your passion for running with others and earn cool swag!  Earn rewards like custom ZallaNix swag, discount codes for running gear, shoes and accessories, virtual rewards, and more just for running and posting!" + Environment.NewLine +
            Environment.NewLine +
            "Check it out if you’re interested and keep running!";

            EmailSubject = Subject;
        }

        private async void OnSendClicked(object obj)
        {
            // The checks run in order and each failing one overwrites validate, so only the last
            // failing message is shown: a blank address with [Name] still in the message yields
            // the [Name] alert.
            string validate = string.Empty;

            if (string.IsNullOrWhiteSpace(EmailTo))
            {
                validate = "An Email Address must be entered!";
            }
            if (string.IsNullOrWhiteSpace(EmailSubject))
            {
                validate = "An Email Subject must be entered!";
            }
            if (string.IsNullOrWhiteSpace(EmailMessage))
            {
                validate = "A message must be entered!";
            }
            if (EmailMessage.Contains("[Name]"))
            {
                validate = "Replace [Name] with a person's name!";
            }

            if (string.IsNullOrWhiteSpace(validate))
            {
                // Network availability is not checked here, so a failed post, like an unparsable
                // reply, is caught below and counts as failure.
                try
                {
                    using (var client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
                    {
                        // The invite records App.UserIdentifier as UserId and App.UserId as
                        // CreateUser, with the local device time as CreateDate.
                        var jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new InviteModel
                        {
                            UserId = App.UserIdentifier,
                            EmailTo = EmailTo,
                            EmailSubject = EmailSubject,
                            EmailMessage = EmailMessage,
                            CreateDate = DateTime.Now,
                            CreateUser = App.UserId
                        }), Encoding.UTF8, "application/json");
                        
                        var postResponse = await client.PostAsync($"{App.BaseApiUrl}AddInvite", jsonContent);
                        var returnString = await postResponse.Content.ReadAsStringAsync();
                        var returned = Newtonsoft.Json.JsonConvert.DeserializeObject<InviteModel>(returnString);
                        // Success is read from StatusCode in the returned body, not from the HTTP
                        // status.
                        if (returned?.StatusCode == StaticValues.Success)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Invite", "Invite has been sent!", "ok");
                            // ".." pops back to the previous page once the success alert has been
                            // dismissed.
                            await Shell.Current.GoToAsync("..");
                        }
                        else
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Invite", "There was an issue sending your invite!", "ok");
                    }
                }
                catch (Exception)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Invite", "There was an issue sending your invite!", "ok");
                }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Invite", validate, "ok");
            }

        }

        private async void OnContactsClicked(object obj)
        {
            try
            {
                var contact = await Contacts.PickContactAsync();

                // A cancelled pick returns null and leaves both fields as they were.
                if(contact == null)
                    return;

                if (!string.IsNullOrWhiteSpace(contact.GivenName))
                {
                    // Replaces every [Name] in the current message; if the token is already gone,
                    // the message stays unchanged.
                    EmailMessage = EmailMessage.Replace("[Name]", contact.GivenName);
                }

                // Only the first address is used; a contact with no addresses leaves EmailTo as it
                // was.
                var email = contact.Emails?.FirstOrDefault();
                if (email != null)
                {
                    if (!string.IsNullOrWhiteSpace(email?.EmailAddress))
                    {
                        EmailTo = email.EmailAddress;
                    }

                }
            }
            catch (Exception)
            {
                // Contact is not exist
            }



        }
    }
}
