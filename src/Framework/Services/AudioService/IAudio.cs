/*
 * The audio contract: playing named effects, and reading and toggling mute.
 */
namespace BrataRen.Framework.Services.AudioService{

	public interface IAudio{
		void PlayEffect(string effect, float volume = 1f, float pitch = 1f, bool isLooping = false);
		bool IsMuted();
		void ToggleAudio();
	}
}
