/*
 * Reward type record that GetRewardTypes fills with a trimmed code and description.
 */
namespace Zallanix.Models
{
	public class RewardType
	{
		public int RewardTypeId { get; set; }
		public string RewardCode { get; set; }
		public int Points { get; set; }
		public string Description { get; set; }
	}
}
