// Stand-in for the Unity engine (UnityEngine): Camera with a real perspective projection from its transform, and Screen, for running the project's code outside Unity.
namespace UnityEngine
{
    /// <summary>Screen size in pixels; the host may set it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public class Camera : Behaviour
    {
        private float? aspectOverride;

        /// <summary>The first live, active and enabled camera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Component component in HostLoop.components)
                {
                    if (component is Camera camera && camera.enabledState)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Width over height: of the target texture or the screen unless set.</summary>
        public float aspect
        {
            get => aspectOverride ?? (float)PixelWidth / PixelHeight;
            set => aspectOverride = value;
        }

        public RenderTexture targetTexture { get; set; }

        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Nothing is drawn outside Unity.</summary>
        public void Render()
        {
        }

        /// <summary>Viewport x and y run 0..1 from the bottom-left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float halfWidth = halfHeight * aspect;
            return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Screen x and y are pixels from the bottom-left; z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
        }
    }
}
