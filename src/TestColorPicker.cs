/*
 * Each frame reads three sliders as red, green and blue, shows their values in labels, and applies
 * the resulting opaque colour to two labels and a texture.
 */
using UnityEngine;

public class TestColorPicker : MonoBehaviour {

	public UILabel Text1;
	public UILabel Text2;
	public UISlider[] Sliders;		
	public UILabel[] ColorText;
	public UITexture ColorShow;
	float r,g,b;
	// Update is called once per frame
	void Update () {

		// Sliders and ColorText need at least three entries; the slider values go to Color
		// unchanged, and Color uses 0 to 1 channels.
		ColorText[0].text = Sliders[0].value.ToString();
		ColorText[1].text = Sliders[1].value.ToString();
		ColorText[2].text = Sliders[2].value.ToString();
		r = Sliders[0].value;
		g = Sliders[1].value;
		b = Sliders[2].value;


		refreshTextColor();

	}

	private void refreshTextColor(){
		Text1.color = new Color(r,g,b,1);
		Text2.color = new Color(r,g,b,1);
		ColorShow.color = new Color(r,g,b,1);
	}
}
