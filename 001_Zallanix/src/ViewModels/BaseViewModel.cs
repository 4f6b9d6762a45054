/*
 * A base class for view models that provides change-notified IsBusy and Title, plain StatusCode
 * and StatusMessage, and a SetProperty helper. It also offers AddRewardAsync, which looks up a
 * reward type by code and saves a reward for the current user.
 */
using Zallanix.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VellaVex;

namespace Zallanix.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy = false;

        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// SetProperty returns false and raises nothing when the values are equal by the default
        /// comparer; otherwise it stores the value, runs onChanged before the event, and returns
        /// true. CallerMemberName fills in the property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from producing a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public async Task<int> AddRewardAsync(string rewardCode,bool zallaNixShirt, bool personalRecord)
        {
            int statusCode = 0;

            // The first reward type with a matching code is used; an unknown code saves nothing.
            RewardType rewardType = App.RewardTypes.Where(x => x.RewardCode == rewardCode).FirstOrDefault();
            if(rewardType != null)
            {
                // The points double when zallaNixShirt is true, e.g. a 25-point type is saved as
                // 50.
                RewardModel model = new RewardModel { UserId = App.UserIdentifier, RewardTypeId=rewardType.RewardTypeId,RewardDate= DateTime.Now,
                    Points= zallaNixShirt? rewardType.Points*2: rewardType.Points, Void =false, LastUpdateDate = DateTime.Now, LastUpdateUser = App.UserId
                };
                await DataAccessModel.AddRewardAsync(model);  
                
            }
            return statusCode;

        }

    }
}
