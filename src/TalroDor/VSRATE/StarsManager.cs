/*
 * Shows a star rating: clicking index num makes stars 0 through num opaque and the rest
 * transparent, then raises a static event with num.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.VSRATE
{
	public class StarsManager : MonoBehaviour
	{
		public GameObject[] stars;

		void Awake()
		{
			for (int i = 0; i < stars.Length; i++) {
				SetColorAlpha(stars [i], 0);
			}
		}

		public void OnClicked(int num){
			// num is zero-based and must be below stars.Length; num 2 lights three stars.
			for (int i = 0; i <= num; i++) {
				SetColorAlpha(stars[i], 1);
			}
			for (int i = num + 1; i < stars.Length; i++) {
				SetColorAlpha(stars[i], 0);
			}

			if (onNewratingEvent != null)
			{
				onNewratingEvent(num);
			}
		}

		private void SetColorAlpha(GameObject obj, float alpha){
			Color color = obj.GetComponent<Image> ().color;
			color.a = alpha;
			obj.GetComponent<Image> ().color = color;
		}

		public delegate void OnNewratingEventHandler(int index);
		public static event OnNewratingEventHandler onNewratingEvent;

	}
}
