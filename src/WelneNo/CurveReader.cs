using UnityEngine;

namespace WelneNo
{
    /// <summary>
    /// Allows other scripts to access an AnimationCurve and query its current value. 
    /// </summary>
    public class CurveReader : PausableMonoBehaviour
    {
        
        public AnimationCurve curve;
        [Range(0f, 1f)]
        public float evaluationPoint;
        public float value;


        public override void _Start()
        {

        }

        public override void GameUpdateLoop()
        {
            // value only changes when the update loop runs; curve keys should span 0 to 1, the
            // range of the slider.
            value = curve.Evaluate(evaluationPoint);
        }
    }

}
