// Stand-in for Unity's Animator and ParticleSystem as state holders: Play remembers the state; particles are emitted all at once.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		internal string state;

		public void Play(string stateName) { state = stateName; }
	}

	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Color32 startColor { get; set; }
		}

		Particle[] particles = new Particle[0];

		public int maxParticles { get; set; } = 1000;
		public bool isPlaying { get; private set; }

		// Play emits maxParticles particles at the system's position.
		public void Play()
		{
			if (!isPlaying) {
				particles = new Particle[maxParticles];
				for (int i = 0; i < particles.Length; i++)
					particles[i] = new Particle { position = transform.position, startColor = new Color32(255, 255, 255, 255) };
			}
			isPlaying = true;
		}

		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }

		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, this.particles.Length);
			System.Array.Copy(this.particles, particles, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			this.particles = new Particle[System.Math.Min(size, particles.Length)];
			System.Array.Copy(particles, this.particles, this.particles.Length);
		}
	}
}
