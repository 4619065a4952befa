/*
 * Plain goal data for an episode: target text, an integer level, realization text and a done flag.
 */
namespace Torlelia.Dorlavan.Core
{
    public class TreatmentGoal
    {
        public string Id { get; set; }
        public string EpisodeId { get; set; }
        public string Target { get; set; }
        public int Level { get; set; } 
        public string Realization { get; set; }
        public bool Done { get; set; }
    }
}
