using UnityEngine;

/// <summary>
/// Shows one subtitle line at the bottom of the screen, choosing English or the other language from
/// PlayerPrefs and splitting long lines in two.
/// </summary>
public class Subs : MonoBehaviour {
	
	public string[] text;
	public string[] textEng;
	int curText; // What text to print.
	bool isActive;
	private int maxTextLength;
	private float textHeight; // Values are set on start. Used for positioning and scaling in OnGUI
	private float timeOut;
	public GUIStyle style;
	public int CommaSearchDistance = 7;

	public delegate void TextOver();
	public event TextOver onTextOver; // Event that will be sent to whoever wants to know when a text is over. Prints nothing.
	void Start()
	{
		// An unset LANG counts as English; any other value keeps the default array.
		if(PlayerPrefs.GetString("LANG") == string.Empty || PlayerPrefs.GetString("LANG") == "ENG")
		{
			text = textEng;
		}
		bool doubleHeight = false;

		// First find the longest text.
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i].Length > maxTextLength)
			{
				maxTextLength = text[i].Length;
			}
		}
		// Then scale larger texts to fit the screen width.
		for (int i = 0; i < text.Length; i++)
		{
			string s = text[i]; // This bit of code is to makes sure the strings aren't too long for the display.
			GUIContent tempC = new GUIContent(s.Substring(s.Length / 2)); // Just grab 50% of the string.
			// CommaSearchDistance controls the maximum difference between two lines. A mechanism to tell proportional (ok) fonts from monospace (not ok) fonts.
			// All the CommaSearchDistance-based calculations would be unneccesary with a monospace font.
			while (style.CalcSize(tempC).x * (1 + ((float)CommaSearchDistance / maxTextLength)) > Screen.width)
			{
				style.fontSize--;
				doubleHeight = true; // We can probably assume that if one line of text has been scaled down it's best to have a double height label area everywhere.
				
			} // Use that half string to determine if it's too large for the screen. This is helpful because it spans longest when we get to the comma. It also assumes a centered alignment.
		}
		// Height is taken from the first text, so text must not be empty.
		textHeight = style.CalcSize(new GUIContent(text[0])).y * (doubleHeight ? 2 : 1); // Text height can now be used in OnGUI.
	}

	void Update () {
		
	}
	
	void OnGUI()
	{
		if(isActive) // Draw the label at the bottom of the screen.
		{
			string s = text[curText];
			if(style.CalcSize(new GUIContent(s)).x > Screen.width - 10)
			{
				// First find the half-way point of the string.
				int half = s.Length / 2;
				// Start a few letters before the half-way point so that we may search FORWARDS for the comma.
				// This function only works with Roboto because it's proportional, a monospace font would throw everything off.
				int bestSoFar = 0;
				// Looks for a split point from a few characters before the middle: the first
				// period or comma wins, otherwise the first space once the search passes half +
				// CommaSearchDistance. If no split point is found, the original midpoint is kept.
				for (int i = half - (CommaSearchDistance / 2) ; i < s.Length; i++)
				{
					if(s[i] == ' ' && bestSoFar == 0)
					{
						bestSoFar = i;
					}
					else if(s[i] == '.' || s[i] == ',' )
					{
						half = i;
						break;
					}
					else if(i > half + CommaSearchDistance && bestSoFar > 0)
					{
						half = bestSoFar;
						break;
					}
				}
				// We've found the comma nearest to half. Break it down into two strings and concatenate them with a newline in between.
				string s1 = s.Substring(0, half + 1);
				string s2 = s.Substring(half + 1, s.Length - half - 1);
				s = s1 + "\n" + s2;
			}
			// The rect is twice textHeight tall, leaving room for the two-line split.
			GUI.Label(new Rect(0, Screen.height - textHeight - 50, Screen.width, textHeight * 2), s, style);
			
			// Deactivates and raises onTextOver once the timeout passes; the event fires on the
			// first GUI pass after that.
			if(timeOut < Time.time)
			{
				isActive = false; // This is done automatically.
				if(onTextOver != null)
				{
					onTextOver(); // Send the onTextOver event to anyone who wants it.
				}
			}
		}
	}
	
	/// <summary>
	/// index must be valid for text; time is the display duration in seconds.
	/// </summary>
	public void PrintSubs(int index, float time)
	{
		isActive = true;
		curText = index;

		timeOut = Time.time + time;
	}
	public void PrintSubs(int index)
	{
		// Infinite duration: shown until StopSubs.
		PrintSubs(index, float.PositiveInfinity);
	}
	public void StopSubs()
	{
		// Setting the timeout to 0 makes the next OnGUI end the text and fire onTextOver.
		timeOut = 0;
	}
}
