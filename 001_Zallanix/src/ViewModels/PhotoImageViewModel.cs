/*
 * Represents one photo tile: its id and image are bound properties, and its command opens the
 * full-size photo page for the tile passed as the command parameter.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zallanix.ViewModels
{
    public class PhotoImageViewModel : BaseViewModel
    {
        private int id;
        private ImageSource photo;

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

        public ImageSource Photo
        {
            get
            {
                return this.photo;
            }

            set
            {
                if (this.photo == value)
                {
                    return;
                }

                this.photo = value;
                this.OnPropertyChanged(nameof(Photo));
            }
        }

        public Command UserPhotoCommand { get; }

        public PhotoImageViewModel()
        {
            // The generic command expects a PhotoImageViewModel parameter, which the handler casts
            // back after a null check; a null parameter does nothing.
            UserPhotoCommand = new Command<PhotoImageViewModel>(async (PhotoImageViewModel obj) => await OnUserPhotoClicked(obj));
        }

        async Task OnUserPhotoClicked(object obj)
        {
            if (obj != null)
            {
                PhotoImageViewModel photoModel = (PhotoImageViewModel)obj;
                // The id travels as the photoId query parameter of a route relative to the current
                // shell location; for example, id 42 gives "PicsPage?photoId=42".
                await Shell.Current.GoToAsync($"PicsPage?photoId={photoModel.Id}");
            }
        }
    }
}
