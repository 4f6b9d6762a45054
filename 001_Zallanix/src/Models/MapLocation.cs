/*
 * Map marker data whose Position raises PropertyChanged only when set to a different value. MapId
 * and MapIcon change without notice, while Address and Description are fixed at construction.
 */
using System.ComponentModel;

using Xamarin.Forms.GoogleMaps;

namespace Zallanix.Models
{
	public class MapLocation : INotifyPropertyChanged
	{
		private Position position;

		public int MapId { get; set; }
		public string Address { get; }
		public string Description { get; }
		public BitmapDescriptor MapIcon { get; set; }
		public Position Position
		{
			get => position;
			set
			{
				if (!position.Equals(value))
				{
					position = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position)));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public MapLocation(int mapId, string address, string description, Position position, BitmapDescriptor mapIcon)
		{
			this.MapId = mapId;
			this.Address = address;
			this.Description = description;
			// This goes through the setter, but no handler can be attached yet, so no event fires.
			this.Position = position;
			this.MapIcon = mapIcon;
		}
	}
}
