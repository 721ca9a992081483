// Stand-in for UnityEngine.AudioSource: silent, keeps the values the game sets.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public float pitch = 1f;
		public float volume = 1f;
	}
}
