/*
 * Plain pair of an episode id and an episode string.
 */
namespace Torlelia.Dorlavan.Core
{
    public class TreatmentEpisode
	{
		public TreatmentEpisode()
		{
		}

		public string EpisodeId { get; set; }

		public string Episode { get; set; }
	}
}
