/*
 * Records, once at Start, the rectangle a UI page covers in its parent's local space, derived from
 * its local position, pivot and sizeDelta.
 */
using UnityEngine;

namespace WelneNo
{
public class MicroFichePage : MonoBehaviour {

    public PageDimensions dimensions;
    public Microfiche mf;

    void Start () {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        // Example: local x 100, pivot 0.5 and width 200 give xMin 0 and xMax 200, while a pivot of
        // 0 would give 100 and 300.
        float xMin = gameObject.transform.localPosition.x - rt.pivot.x * rt.sizeDelta.x;
        float xMax = gameObject.transform.localPosition.x + (1f - rt.pivot.x) * rt.sizeDelta.x;
        float yMin = gameObject.transform.localPosition.y - rt.pivot.y * rt.sizeDelta.y;
        float yMax = gameObject.transform.localPosition.y + (1f - rt.pivot.y) * rt.sizeDelta.y;
        dimensions = new PageDimensions (xMin, xMax, yMin, yMax);
    }

    void Update () {}

    public struct PageDimensions {
        public float xMin;
        public float xMax;
        public float yMin;
        public float yMax;

        public PageDimensions (float xMin, float xMax, float yMin, float yMax) {
            this.xMin = xMin;
            this.xMax = xMax;
            this.yMin = yMin;
            this.yMax = yMax;
        }
    }
}

}
