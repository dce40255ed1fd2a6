/*
 * EduUtils.Visual: ParticleSystemCleaner reports and removes a finished effect; EDUGrayscale turns a
 * sprite gray.
 */
using UnityEngine;

namespace EduUtils.Visual
{
    public class ParticleSystemEvent
    {
        public readonly GameObject target;

        public ParticleSystemEvent(GameObject target)
        {
            this.target = target;
        }
    }

    public class ParticleSystemCleaner : MonoBehaviour
    {
        public delegate void ParticleSystemDelegate(ParticleSystemEvent e);
        public event ParticleSystemDelegate ParticleSystemDone;

        /// <summary>Once the system no longer plays, raises ParticleSystemDone and destroys the effect.</summary>
        private void Update()
        {
            if (!GetComponent<ParticleSystem>().IsAlive())
            {
                ParticleSystemDone?.Invoke(new ParticleSystemEvent(gameObject));
                Destroy(gameObject);
            }
        }
    }

    public class EDUGrayscale : MonoBehaviour
    {
        private void Awake()
        {
            var r = GetComponent<SpriteRenderer>();
            float g = r.color.grayscale;
            r.color = new Color(g, g, g, r.color.a);
        }
    }
}
