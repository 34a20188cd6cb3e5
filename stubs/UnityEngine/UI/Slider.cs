// A stand-in for Unity's UI slider: a value kept between its bounds.
namespace UnityEngine.UI {
	public class Slider : MonoBehaviour {
		float sliderValue;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1;
		public bool wholeNumbers { get; set; }

		public float value {
			get { return sliderValue; }
			set {
				float clamped = System.Math.Clamp(value, minValue, maxValue);
				sliderValue = wholeNumbers ? (float)System.Math.Round(clamped) : clamped;
			}
		}
	}
}
