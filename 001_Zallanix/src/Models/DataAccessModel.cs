/*
 * Wraps every call the app makes to its remote API. Each method first checks that the device has
 * full or constrained internet and that App.SimulateDisconnected is off. It then opens a fresh
 * HttpClient with Basic credentials from App.AdminUserId and App.AdminPassword and reads JSON with
 * Newtonsoft.Json. Reads are GETs with ids in the query string and give back an empty new model or
 * list when offline. Writes POST the model as JSON and return the model parsed from the reply.
 * Offline, they return the caller's object marked with status 100 and a no-network message.
 */
using Newtonsoft.Json;
using VellaVex;
using Zallanix.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Zallanix.Models
{
	/// <summary>
	/// Holds no state of its own: every member is static and reads App for the base URL, the
	/// credentials and the offline switch.
	/// </summary>
	public class DataAccessModel
	{
		/// <summary>
		/// Fetches one user by id. Offline it returns a default UserModel. On any request or parse
		/// error it writes the message to the console and still returns that default, so the caller
		/// never gets an exception from here.
		/// </summary>
		public static async Task<UserModel> GetUserModelAsync(int userId)
		{
			UserModel userModel = new UserModel();
			try
			{
				// Both full and constrained internet count as online; any other access state skips
				// the request.
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					// App.SimulateDisconnected forces the offline path even when the device is
					// connected.
					if (!App.SimulateDisconnected)
					{
						// A new client is built for each call and disposed when the block ends, so
						// the credentials are read from App on every request.
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							// GetStringAsync throws on a non-success HTTP status, which lands in
							// the catch and leaves the default model in place. No separator is
							// added before the endpoint, so App.BaseApiUrl must end with its own
							// slash: userId 7 gives <base>GetUser?userId=7.
							string resultAsync = await client.GetStringAsync(string.Format("{0}GetUser?userId={1}", App.BaseApiUrl, userId.ToString()));
							userModel = JsonConvert.DeserializeObject<UserModel>(resultAsync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return userModel;
		}

		/// <summary>
		/// Blocking twin of GetUserModelAsync. It waits on .Result instead of awaiting, so the
		/// calling thread is held until the response arrives. It has the same default-on-offline
		/// and log-on-error behaviour.
		/// </summary>
		public static UserModel GetUserModel(int userId)
		{
			UserModel userModel = new UserModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							userModel = JsonConvert.DeserializeObject<UserModel>(client.GetStringAsync(string.Format("{0}GetUser?userId={1}", App.BaseApiUrl, userId.ToString())).Result);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return userModel;
		}

		/// <summary>
		/// Loads the settings object synchronously from GetSettings. It returns a default
		/// SettingModel when offline or after a logged failure, like GetUserModel.
		/// </summary>
		public static SettingModel GetSettingModel()
		{
			SettingModel settingModel = new SettingModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							settingModel = JsonConvert.DeserializeObject<SettingModel>(client.GetStringAsync(App.BaseApiUrl + "GetSettings").Result);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return settingModel;
		}

		/// <summary>
		/// Fetches a photo by photo id and owner id, both sent in the query: id 12 and userId 3
		/// give GetPhoto?id=12&amp;userId=3. Offline or on error the empty PhotoModel comes back.
		/// </summary>
		public static async Task<PhotoModel> GetPhotoModelAsync(int id, int userId)
		{
			PhotoModel photoModel = new PhotoModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							string resultAsync = await client.GetStringAsync(string.Format("{0}GetPhoto?id={1}&userId={2}", App.BaseApiUrl, id.ToString(), userId.ToString()));
							photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultAsync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return photoModel;
		}

		/// <summary>
		/// Loads the advertisement list, which is empty when offline. There is no try/catch here,
		/// so network failures, non-success statuses and bad JSON reach the awaiting caller.
		/// </summary>
		public static async Task<List<AdvertisementModel>> GetAdvertisementModelsAsync()
		{
			List<AdvertisementModel> adModels = new List<AdvertisementModel>();
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					// The appLocation value is fixed in the URL, so every call requests the same
					// set.
					string resultAsync = await client.GetStringAsync(App.BaseApiUrl + "GetAdvertisements?appLocation=RWPICS");
					adModels = JsonConvert.DeserializeObject<List<AdvertisementModel>>(resultAsync);
				}
			}
			return adModels;
		}
		/// <summary>
		/// Same pattern as GetPhotoModelAsync against GetFullSizePhoto. The default PhotoModel
		/// comes back when offline or after a logged error.
		/// </summary>
		public static async Task<PhotoModel> GetFullSizePhotoAsync(int id, int userId)
		{
			PhotoModel photoModel = new PhotoModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							string resultAsync = await client.GetStringAsync(string.Format("{0}GetFullSizePhoto?id={1}&userId={2}", App.BaseApiUrl, id.ToString(), userId.ToString()));
							photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultAsync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return photoModel;
		}

		/// <summary>
		/// Rounded and plain thumbnails are fetched by photo id alone, with no user id. Both fall
		/// back to an empty PhotoModel.
		/// </summary>
		public static async Task<PhotoModel> GetRoundedThumbnailPhotoModelAsync(int id)
		{
			PhotoModel photoModel = new PhotoModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							string resultAsync = await client.GetStringAsync(string.Format("{0}GetRoundedThumbnailPhoto?id={1}", App.BaseApiUrl, id.ToString()));
							photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultAsync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return photoModel;
		}
		/// <summary>
		/// Same as GetRoundedThumbnailPhotoModelAsync but against GetThumbnailPhoto.
		/// </summary>
		public static async Task<PhotoModel> GetThumbnailPhotoModelAsync(int id)
		{
			PhotoModel photoModel = new PhotoModel();
			try
			{
				if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
				{
					if (!App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							string resultAsync = await client.GetStringAsync(string.Format("{0}GetThumbnailPhoto?id={1}", App.BaseApiUrl, id.ToString()));
							photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultAsync);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return photoModel;
		}

		/// <summary>
		/// Posts the friend link and returns the server's version of it, which is a new object
		/// rather than the one passed in. There is no try/catch, so request failures reach the
		/// caller. Offline, the caller's own instance is changed in place and returned.
		/// </summary>
		public static async Task<UserFriendModel> AddUserFriendAsync(UserFriendModel userFriendModel)
		{
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					// The whole model is serialized as the JSON body, with UTF-8 and an
					// application/json content type.
					StringContent content = new StringContent(JsonConvert.SerializeObject(userFriendModel), Encoding.UTF8, "application/json");
					// PostAsync does not throw on a non-success HTTP status, so an error response
					// body is still deserialized into the returned model.
					HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AddUserFriend", content);
					string resultAsString = await response.Content.ReadAsStringAsync();
					userFriendModel = JsonConvert.DeserializeObject<UserFriendModel>(resultAsString);
				}
			}
			else
			{
				// Offline, the input is left untouched apart from these two status fields.
				userFriendModel.StatusCode = 100;
				userFriendModel.StatusMessage = "No network connection";
			}
			return userFriendModel;
		}

		/// <summary>
		/// Same flow as AddUserFriendAsync for invites. It returns the server's result on success
		/// and the caller's object marked 100 when offline, and it passes exceptions up.
		/// </summary>
		public static async Task<UserInviteModel> AddUserInviteAsync(UserInviteModel userInviteModel)
		{
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					StringContent content = new StringContent(JsonConvert.SerializeObject(userInviteModel), Encoding.UTF8, "application/json");
					HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AddUserInvite", content);
					string resultAsString = await response.Content.ReadAsStringAsync();
					userInviteModel = JsonConvert.DeserializeObject<UserInviteModel>(resultAsString);
				}
			}
			else
			{
				userInviteModel.StatusCode = 100;
				userInviteModel.StatusMessage = "No network connection";
			}
			return userInviteModel;
		}

		/// <summary>
		/// Deletion is also a POST carrying the full invite model, and the server's reply becomes
		/// the returned reference.
		/// </summary>
		public static async Task<UserInviteModel> DeleteUserInviteAsync(UserInviteModel userInviteModel)
		{
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					StringContent content = new StringContent(JsonConvert.SerializeObject(userInviteModel), Encoding.UTF8, "application/json");
					HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "DeleteUserInvite", content);
					string resultAsString = await response.Content.ReadAsStringAsync();
					userInviteModel = JsonConvert.DeserializeObject<UserInviteModel>(resultAsString);
				}
			}
			else
			{
				userInviteModel.StatusCode = 100;
				userInviteModel.StatusMessage = "No network connection";
			}
			return userInviteModel;
		}

		/// <summary>
		/// Records an acknowledgement by posting the model. Like the other Add methods, it lets
		/// exceptions escape to the caller.
		/// </summary>
		public static async Task<AcknowledgePhotoModel> AddUserAcknowledgeAsync(AcknowledgePhotoModel acknowledgePhotoModel)
		{
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					StringContent content = new StringContent(JsonConvert.SerializeObject(acknowledgePhotoModel), Encoding.UTF8, "application/json");
					HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AcknowlegePhoto", content);
					string resultAsString = await response.Content.ReadAsStringAsync();
					acknowledgePhotoModel = JsonConvert.DeserializeObject<AcknowledgePhotoModel>(resultAsString);
				}
			}
			else
			{
				acknowledgePhotoModel.StatusCode = 100;
				acknowledgePhotoModel.StatusMessage = "No network connection";
			}
			return acknowledgePhotoModel;
		}

		/// <summary>
		/// Unlike the Add methods, this catches every failure and gives the model
		/// StaticValues.Failure plus the exception message. Callers check StatusCode instead of
		/// catching.
		/// </summary>
		public static async Task<AcknowledgePhotoModel> DeleteUserAcknowledgeAsync(AcknowledgePhotoModel acknowledgePhotoModel)
		{
			try
			{
				if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
				{
					using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
					{
						StringContent content = new StringContent(JsonConvert.SerializeObject(acknowledgePhotoModel), Encoding.UTF8, "application/json");
						HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "DeleteUserPhotoAcknowlege", content);
						string resultAsString = await response.Content.ReadAsStringAsync();
						acknowledgePhotoModel = JsonConvert.DeserializeObject<AcknowledgePhotoModel>(resultAsString);
					}
				}
				else
				{
					acknowledgePhotoModel.StatusCode = 100;
					acknowledgePhotoModel.StatusMessage = "No network connection";
				}
			}
			catch (Exception ex)
			{
				// A failure in the request or the parse happens before the reference is replaced,
				// so these fields are written onto the caller's own object.
				acknowledgePhotoModel.StatusCode = StaticValues.Failure;
				acknowledgePhotoModel.StatusMessage = ex.Message;
			}
			return acknowledgePhotoModel;
		}

		/// <summary>
		/// Same catch-all status handling as DeleteUserAcknowledgeAsync, applied to a friend link.
		/// </summary>
		public static async Task<UserFriendModel> DeleteUserFriendAsync(UserFriendModel userFriendModel)
		{
			try
			{
				if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
				{
					using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
					{
						StringContent content = new StringContent(JsonConvert.SerializeObject(userFriendModel), Encoding.UTF8, "application/json");
						HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "DeleteUserFriend", content);
						string resultAsString = await response.Content.ReadAsStringAsync();
						userFriendModel = JsonConvert.DeserializeObject<UserFriendModel>(resultAsString);
					}
				}
				else
				{
					userFriendModel.StatusCode = 100;
					userFriendModel.StatusMessage = "No network connection";
				}
			}
			catch (Exception ex)
			{
				userFriendModel.StatusCode = StaticValues.Failure;
				userFriendModel.StatusMessage = ex.Message;
			}
			return userFriendModel;
		}

		/// <summary>
		/// Builds the request body itself from the two ids, so callers pass only numbers. The
		/// returned model reports the outcome in StatusCode.
		/// </summary>
		public static async Task<PhotoModel> DeletePhotoAsync(int photoId, int userId)
		{
			// StatusCode starts as StaticValues.Unknown and is sent to the server in the body.
			// Each branch below either replaces the object or overwrites the status.
			PhotoModel photoModel = new PhotoModel
			{
				Id = photoId,
				UserId = userId,
				StatusCode = StaticValues.Unknown
			};
			try
			{
				if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
				{
					using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
					{
						StringContent content = new StringContent(JsonConvert.SerializeObject(photoModel), Encoding.UTF8, "application/json");
						HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "DeletePhoto", content);
						string resultAsString = await response.Content.ReadAsStringAsync();
						photoModel = JsonConvert.DeserializeObject<PhotoModel>(resultAsString);
					}
				}
				else
				{
					photoModel.StatusCode = 100;
					photoModel.StatusMessage = "No network connection";
				}
			}
			catch (Exception ex)
			{
				photoModel.StatusCode = StaticValues.Failure;
				photoModel.StatusMessage = ex.Message;
			}
			return photoModel;
		}

		/// <summary>
		/// Synchronous list of a user's uncashed redemptions, empty when offline. With no
		/// try/catch, a failed request or parse throws to the caller, wrapped by .Result in an
		/// AggregateException.
		/// </summary>
		public static List<RedemptionModel> GetUncashedRedemptions(int userId)
		{
			List<RedemptionModel> redData = new List<RedemptionModel>();
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					redData = JsonConvert.DeserializeObject<List<RedemptionModel>>(client.GetStringAsync(string.Format("{0}GetUncashedRedemptions?userId={1}", App.BaseApiUrl, userId.ToString())).Result);
				}
			}
			return redData;
		}

		/// <summary>
		/// Creates a redemption for the current user from a type code. App.RedemptionTypes must
		/// already contain that code. If it does not, no request is made and the returned model
		/// carries StaticValues.Unknown.
		/// </summary>
		public static async Task<RedemptionModel> AddRedemption(string redemptionTypeCode)
		{
			RedemptionModel redemptionModel = new RedemptionModel { StatusCode = StaticValues.Unknown };
			// The match is an exact, case-sensitive string comparison; when codes repeat, the
			// first entry wins.
			RedemptionTypeModel redemptionTypeModel = App.RedemptionTypes.Where(x => x.TypeCode == redemptionTypeCode).FirstOrDefault();
			if (redemptionTypeModel != null)
			{
				try
				{
					if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
					{
						using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
						{
							// The model is rebuilt here, so the placeholder from the top is
							// discarded. Points come from the type, with null becoming 0 through
							// GetValueOrDefault: a type worth 50 gives PointsRedeemed 50.
							redemptionModel = new RedemptionModel
							{
								UserId = App.UserIdentifier,
								RedemptionDate = DateTime.Now,
								PointsRedeemed = redemptionTypeModel.Points.GetValueOrDefault(),
								RedemptionCode = null,
								RedemptionType = redemptionTypeCode,
								LastUpdateDate = DateTime.Now,
								LastUpdateUser = App.UserId
							};
							StringContent content = new StringContent(JsonConvert.SerializeObject(redemptionModel), Encoding.UTF8, "application/json");
							HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AddRedemption", content);
							string resultAsString = await response.Content.ReadAsStringAsync();
							redemptionModel = JsonConvert.DeserializeObject<RedemptionModel>(resultAsString);
						}
					}
					else
					{
						// Offline, these fields are written onto the Unknown placeholder: the type
						// was found but nothing was sent.
						redemptionModel.StatusCode = 100;
						redemptionModel.StatusMessage = "No network connection";
					}
				}
				catch (Exception ex)
				{
					redemptionModel.StatusCode = StaticValues.Failure;
					redemptionModel.StatusMessage = ex.Message;
				}
			}
			// Three outcomes reach here: the server's model, the placeholder marked 100 or
			// Failure, or the untouched Unknown placeholder when the code was not found.
			return redemptionModel;
		}

		/// <summary>
		/// Downloads reward types synchronously and copies them into the RewardType shape. Offline
		/// it returns an empty list, and errors are not caught.
		/// </summary>
		public static List<RewardType> GetRewardTypes()
		{
			List<RewardType> rewardTypes = new List<RewardType>();
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					List<RewardTypeModel> rewardList = JsonConvert.DeserializeObject<List<RewardTypeModel>>(client.GetStringAsync(App.BaseApiUrl + "GetRewardTypes").Result);
					foreach (RewardTypeModel rewardType in rewardList)
					{
						// RewardCode and Description are trimmed, so every entry needs both
						// non-null or the loop throws. A code with trailing spaces is stored
						// without them.
						rewardTypes.Add(new RewardType { RewardTypeId = rewardType.Id, RewardCode = rewardType.RewardCode.Trim(), Points = rewardType.Points, Description = rewardType.Description.Trim() });
					}
				}
			}
			return rewardTypes;
		}

		/// <summary>
		/// Loads redemption types into fresh RedemptionTypeModel copies. Offline it returns an
		/// empty list, and errors are not caught.
		/// </summary>
		public static List<RedemptionTypeModel> GetRedemptionTypes()
		{
			List<RedemptionTypeModel> redemptionTypes = new List<RedemptionTypeModel>();
			if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
			{
				using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
				{
					List<RedemptionTypeModel> redemptionList = JsonConvert.DeserializeObject<List<RedemptionTypeModel>>(client.GetStringAsync(App.BaseApiUrl + "GetRedemptionTypes").Result);
					foreach (RedemptionTypeModel redemptionType in redemptionList)
					{
						// Only Description is trimmed. TypeCode is copied untrimmed, so any
						// padding from the server stays, and an exact comparison like the one in
						// AddRedemption has to include it.
						redemptionTypes.Add(new RedemptionTypeModel { Id = redemptionType.Id, TypeCode = redemptionType.TypeCode, Description = redemptionType.Description.Trim(), Points = redemptionType.Points });
					}
				}
			}
			return redemptionTypes;
		}


		/// <summary>
		/// Posts a reward and returns the server's reply. The offline and failure paths match the
		/// Delete methods, setting 100 or StaticValues.Failure on the passed-in model.
		/// </summary>
		public static async Task<RewardModel> AddRewardAsync(RewardModel rewardModel)
		{
			try
			{
				if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
				{
					using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
					{
						StringContent content = new StringContent(JsonConvert.SerializeObject(rewardModel), Encoding.UTF8, "application/json");
						HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AddReward", content);
						string resultAsString = await response.Content.ReadAsStringAsync();
						rewardModel = JsonConvert.DeserializeObject<RewardModel>(resultAsString);
					}
				}
				else
				{
					rewardModel.StatusCode = 100;
					rewardModel.StatusMessage = "No network connection";
				}
			}
			catch (Exception ex)
			{
				rewardModel.StatusCode = StaticValues.Failure;
				rewardModel.StatusMessage = ex.Message;
			}
			return rewardModel;
		}

		/// <summary>
		/// Sends a log entry to the server. Exceptions are swallowed with no trace, so a failed
		/// send returns the caller's model with whatever status it already had.
		/// </summary>
		public static async Task<LogMessageModel> LogMessageAsync(LogMessageModel logMessageModel)
		{
			try
			{
				if ((Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet) && !App.SimulateDisconnected)
				{
					using (HttpClient client = HttpClientHelper.GetClient(App.AdminUserId, App.AdminPassword))
					{
						StringContent content = new StringContent(JsonConvert.SerializeObject(logMessageModel), Encoding.UTF8, "application/json");
						HttpResponseMessage response = await client.PostAsync(App.BaseApiUrl + "AddLogMessage", content);
						string resultAsString = await response.Content.ReadAsStringAsync();
						logMessageModel = JsonConvert.DeserializeObject<LogMessageModel>(resultAsString);
					}
				}
				else
				{
					logMessageModel.StatusCode = 100;
					logMessageModel.StatusMessage = "No network connection";
				}
			}
			catch (Exception)
			{
			}
			return logMessageModel;
		}
	}
}
