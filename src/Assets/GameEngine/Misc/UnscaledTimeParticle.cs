using UnityEngine;

namespace Assets.GameEngine.Misc
{
    [RequireComponent(typeof(ParticleSystem))]
    public class UnscaledTimeParticle : MonoBehaviour
    {
        private ParticleSystem _particles;

        public void Awake()
        {
            _particles = GetComponent<ParticleSystem>();
        }

        public void Update()
        {
            // While time is paused near zero, particles are stepped with real time so effects keep
            // moving. Simulate leaves the system paused, so it plays again once time runs.
            if (Time.timeScale < 0.01f)
            {
                _particles.Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
            }
            else if (_particles.isPaused)
            {
                _particles.Play();
            }
        }
    }
}
