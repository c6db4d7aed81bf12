/*
 * Rotates a transform continuously and/or cycles an Image's color between white and a target color
 * while the component is enabled. On each enable, it restores the rotation and color captured on
 * the first enable, then starts the coroutines. Disabling stops them, so every enable starts
 * fresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace SolneVo
{
    public class AnimatedSprite : MonoBehaviour
    {
        public Image image;
        private bool initialized;

        public bool rotate;
        public float rotationSpeed;
        private Quaternion initialRotation;

        public bool animateColor;
        public Color colorAnimateTo;
        public float colorAnimationDuration;
        private Color initialColor;

        /// <summary>
        /// Duration of each leg of the color cycle, computed once on the first enable; a
        /// colorAnimationDuration of 2 gives 1 second toward the target and 1 second back.
        /// </summary>
        private float colorHafDuration;

        void OnEnable()
        {
            Initialize();

            if (animateColor)
            {
                StartCoroutine(AnimateColorTo());
            }

            if (rotate)
            {
                StartCoroutine(Rotate());
            }
        }

        /// <summary>
        /// The first call captures the starting rotation and color; later calls restore them so a
        /// re-enabled object does not resume mid-spin or mid-fade.
        /// </summary>
        void Initialize()
        {
            if (!initialized)
            {
                this.initialized = true;
                initialRotation = transform.localRotation;
                if (image)
                {
                    initialColor = image.color;
                }
                colorHafDuration = colorAnimationDuration / 2;
            }
            else
            {
                transform.localRotation = initialRotation;
                if (image)
                {
                    image.color = initialColor;
                }
            }
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator Rotate()
        {
            while (true)
            {
                // Spins about the local z axis at rotationSpeed degrees per second, negated, and
                // uses deltaTime so the speed does not depend on frame rate.
                transform.Rotate(Vector3.forward, -1 * rotationSpeed * Time.deltaTime);
                yield return null;
            }
        }

        private IEnumerator AnimateColorTo()
        {
            var startingTime = Time.time;

            // Color.Lerp clamps its factor at 1, so after colorHafDuration seconds the color
            // equals the target exactly and the loop ends. Each fade starts from white, not from
            // the captured color.
            while (image.color != colorAnimateTo)
            {
                image.color = Color.Lerp(Color.white, colorAnimateTo, (Time.time - startingTime) / colorHafDuration);
                yield return null;
            }
            // Each leg starts the other, forming an endless cycle that only OnDisable's
            // StopAllCoroutines ends.
            StartCoroutine(AnimateColorBack());
        }

        private IEnumerator AnimateColorBack()
        {
            var startingTime = Time.time;

            while (image.color != Color.white)
            {
                image.color = Color.Lerp(colorAnimateTo, Color.white, (Time.time - startingTime) / colorHafDuration);
                yield return null;
            }
            StartCoroutine(AnimateColorTo());
        }
    }
}
