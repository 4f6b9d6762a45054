/*
 * Holds the map screen's state: a collection of map locations plus the details of one selected
 * photo. GetRoundedThumbnailPhoto fetches a photo model by id and, when it carries a thumbnail,
 * copies its fields into the bound properties. Each setter raises PropertyChanged only on a real
 * change. The MapLocations collection is created empty in the constructor and is not touched by
 * the fetch.
 */
using Zallanix.Models;
using VellaVex;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zallanix.ViewModels
{
    public class MapViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// Backing fields for the selected photo; latitude and longitude are nullable, so the view
        /// can hold no position.
        /// </summary>
        private int id;
        private int userId;
        private string userName;
        private string location;
        private string description;
        private byte[] thumbnailPhoto;
        private decimal? latitude;
        private decimal? longitude;

        #endregion

        #region Public Variables

        /// <summary>
        /// An ObservableCollection notifies bound views of adds and removes; replacing the whole
        /// collection through this setter raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<MapLocation> MapLocations { get; set; }

        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;
                this.OnPropertyChanged(nameof(Id));
            }
        }

        public int UserId
        {
            get
            {
                return this.userId;
            }

            set
            {
                if (this.userId == value)
                {
                    return;
                }

                this.userId = value;
                this.OnPropertyChanged(nameof(UserId));
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }

            set
            {
                if (this.userName == value)
                {
                    return;
                }

                this.userName = value;
                this.OnPropertyChanged(nameof(UserName));
            }
        }

        public string Location
        {
            get
            {
                return this.location;
            }

            set
            {
                if (this.location == value)
                {
                    return;
                }

                this.location = value;
                this.OnPropertyChanged(nameof(Location));
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                if (this.description == value)
                {
                    return;
                }

                this.description = value;
                this.OnPropertyChanged(nameof(Description));
            }
        }

        public byte[] ThumbnailPhoto
        {
            get
            {
                return thumbnailPhoto;
            }

            set
            {
                // This compares array references, not contents, so a new array with the same bytes
                // still raises PropertyChanged while changing the current array in place does not.
                if (this.thumbnailPhoto == value)
                {
                    return;
                }

                this.thumbnailPhoto = value;
                this.OnPropertyChanged(nameof(ThumbnailPhoto));
            }
        }

        public decimal? Latitude
        {
            get
            {
                return this.latitude;
            }

            set
            {
                // Nullable equality treats two nulls as equal and null as unequal to any value, so
                // clearing a set coordinate raises PropertyChanged.
                if (this.latitude == value)
                {
                    return;
                }
                this.latitude = value;
                this.OnPropertyChanged(nameof(Latitude));
            }
        }

        public decimal? Longitude

        {
            get
            {
                return this.longitude;
            }

            set
            {
                if (this.longitude == value)
                {
                    return;
                }

                this.longitude = value;
                this.OnPropertyChanged(nameof(Longitude));   
            }
        }

        #endregion

        /// <summary>
        /// Only the collection is created; the scalar properties keep their defaults (0, null)
        /// until a thumbnail is loaded.
        /// </summary>
        public MapViewModel()
        {
            this.MapLocations = new ObservableCollection<MapLocation>();
        }

        public async Task GetRoundedThumbnailPhoto(int id)
        {
            // When the returned model has no thumbnail the method changes nothing, so the
            // previously shown photo's details stay in place.
            PhotoModel photoModel = await DataAccessModel.GetRoundedThumbnailPhotoModelAsync(id); 
           
            if (photoModel.ThumbnailPhoto != null)
            {
                // Fields are copied one by one, so bound views may see PropertyChanged for the new
                // thumbnail before the matching name and coordinates arrive.
                this.ThumbnailPhoto = photoModel.ThumbnailPhoto;
                this.UserName = photoModel.UserName;
                this.Description = photoModel.Description;
                this.Id = photoModel.Id;
                this.UserId = photoModel.UserId;
                this.Latitude = photoModel.Latitude;
                this.Longitude = photoModel.Longitude;
                // Address is trimmed and joined to State with a comma: Address "abc  " and State
                // "XY" give "abc, XY"; a null Address gives ", XY".
                this.Location = photoModel.Address?.Trim() + ", " + photoModel.State;
            }
        }
    }

}
