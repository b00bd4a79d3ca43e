using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen fade for SceneControl. FadeIn 1 darkens FadeImage and, once it is black, has the
/// scene's SceneControl (on this same object) run the progress-bar load of SceneToLoad. FadeIn 2
/// clears it again, then hides the image and switches this control off.
/// </summary>
public class FadeControl : MonoBehaviour
{
    public int FadeIn;
    public int SceneToLoad;
    public Image FadeImage;

    // Update is called once per frame
    void Update()
    {
        Color TempColor = FadeImage.color;

        if (FadeIn == 1)
        {
            // Same rate as the UI fades: 2 alpha per second.
            TempColor.a += 2 * Time.deltaTime;

            if (TempColor.a >= 1)
            {
                TempColor.a = 1;
                FadeIn = 0;
                GetComponent<SceneControl>().LoadScene(SceneToLoad);
            }
        }
        else if (FadeIn == 2)
        {
            TempColor.a -= 2 * Time.deltaTime;

            if (TempColor.a <= 0)
            {
                TempColor.a = 0;
                FadeIn = 0;
                FadeImage.enabled = false;
                enabled = false;
            }
        }

        FadeImage.color = TempColor;
    }

    public void SetFadeImageSize()
    {
        // Covers the whole screen.
        FadeImage.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
    }
}
