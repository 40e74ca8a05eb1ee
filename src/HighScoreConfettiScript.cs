/*
 * Gives each particle a random start color from a three-color palette. Each LateUpdate reads the
 * live particles, recolors them and writes them back. The flag is set only once some particles
 * exist, so it retries until emission begins.
 */
using UnityEngine;

public class HighScoreConfettiScript : MonoBehaviour
{
  ParticleSystem system;
  ParticleSystem.Particle[] particles;

  Color32[] colors = new Color32[] {
    new Color32(0x00, 0xff, 0x00, 0xff),
    new Color32(0x00, 0xff, 0xff, 0xff),
    new Color32(0xff, 0x00, 0x00, 0xff)
  };

  bool haveAssignedColors = false;

  public float m_Drift = 0.01f;

  void LateUpdate () {
    InitializeIfNeeded();

    if(!haveAssignedColors)
    {
      int particleCount = system.GetParticles(particles);

      for (int i = 0; i < particleCount; i++)
      {
        particles[i].startColor = colors[Random.Range(0, colors.Length)];
      }

      system.SetParticles(particles, particleCount);
      if(particleCount > 0)
      {
        haveAssignedColors = true;
      }
    }
  }
  
  void InitializeIfNeeded()
  {
    if (system == null)
    {
      system = GetComponent<ParticleSystem>();
    }

    // Buffer must hold maxParticles so GetParticles can return every live particle.
    if (particles == null || particles.Length < system.maxParticles)
    {
      particles = new ParticleSystem.Particle[system.maxParticles];
    }
  }
}
