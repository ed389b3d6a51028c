/*
 * Streams the settings of two lights over OSC every frame. Start fetches the OSCHandler singleton
 * and calls Init, which opens the "Out" client. Update then refreshes the handler's logs and sends
 * each light's colour channels and intensity as single float messages.
 */
using UnityEngine;

namespace WelneNo
{
    public class LightsController : MonoBehaviour
    {

        private OSCHandler osch;

        [Header("Light 1")]
        [Range(0f, 1f)]
        public float light1_intensity;

        public Color light1_color;

        [Range(0f, 1f)]
        [Header("Light 2")]
        public float light2_intensity;

        public Color light2_color;

        [System.Serializable]
        public struct OSCParameter
        {
            [Range(-1f,1f)]
            public float value;
            [Range(0,511)]
            public int channel;
        }

        void Start()
        {
            if (OSCHandler.Instance != null)
            {
                osch = OSCHandler.Instance;
                osch.Init();
            }
            else
            {
                Debug.LogError("Error: OSCHandler isntance is null or cannot be loaded.");
                return;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Stays idle until Start has stored the handler.
            if (osch == null)
                return;

            osch.UpdateLogs();

            // Light 1 uses addresses 0 to 3 (intensity, red, green, blue) and light 2 uses 6 to 9;
            // with eight sends per frame, the handler's 25-entry log fills in about three frames.
            osch.SendMessageToClient<float>("Out", "/lj/osc/1", light1_color.r);
            osch.SendMessageToClient<float>("Out", "/lj/osc/2", light1_color.g);
            osch.SendMessageToClient<float>("Out", "/lj/osc/3", light1_color.b);

            osch.SendMessageToClient<float>("Out", "/lj/osc/7", light2_color.r);
            osch.SendMessageToClient<float>("Out", "/lj/osc/8", light2_color.g);
            osch.SendMessageToClient<float>("Out", "/lj/osc/9", light2_color.b);

            osch.SendMessageToClient<float>("Out", "/lj/osc/0", light1_intensity);
            osch.SendMessageToClient<float>("Out", "/lj/osc/6", light2_intensity);
        }
    }
}
