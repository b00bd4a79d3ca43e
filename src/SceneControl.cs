/*
 * Drives scene changes behind a loading screen. The static StartLoadScene arms the shared
 * FadeControl. LoadSceneProgress loads the target scene asynchronously with activation held back,
 * growing a progress bar and a percentage text. Once loading reaches 0.9, the bar is snapped full
 * and FadeUI fades the four loading widgets out, sets the fade back on FadeControl and lets the
 * new scene activate. The static fields are shared, so Start must run on an instance before any
 * static call that uses FadeControlRef.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Serializable lets Unity store and edit instances of this class inside serialized fields.
/// </summary>
[System.Serializable]
public class RectColider{
	public Rect Size;
	public int Type;
	public int ExtraValue;
}

public class SceneControl : MonoBehaviour
{
	public static int CurrentScene;
	public static int SceneToLoad;
	public static FadeControl FadeControlRef;
	public FadeControl FCREf;
	public AsyncOperation SceneLoadAsync;
	public Text ProgressText;
	public Text LoadingText;
	public Image ProgressImageBar;
	public Image FullImageBar;
	public GameObject CanvasTransform;
	public GameObject FadeCanvasTransform;
	public float ImageBarfactor;
	public float TimeToShowBar;
	public float LoadDelay;
	bool StopLoading =false;
	// Start is called before the first frame update
    void Start()
    {
		CurrentScene = SceneManager.GetActiveScene().buildIndex;
		SceneLoadAsync = null;
		// The full bar's width is the scale for the progress bar: with a width of 400 and progress
		// 0.45 the bar becomes 180 wide.
		ImageBarfactor = FullImageBar.rectTransform.sizeDelta.x;
		FadeControlRef = FCREf;
	}

	void OnLevelWasLoaded(int level){
		
	}

	public static void StartLoadScene(int index){
		SceneToLoad = index;
		FadeControlRef.FadeIn = 1;
		FadeControlRef.SetFadeImageSize();
		FadeControlRef.FadeImage.enabled = true;
		FadeControlRef.SceneToLoad = index;
		FadeControlRef.enabled = true;
	}

	public void LoadScene(int index){
		StartCoroutine ("LoadSceneProgress");
	}
	public static void LoadSceneFast(int index){
		SceneManager.LoadScene (index);
	}

	public static void RestartScene(){
		StartLoadScene (CurrentScene);
	}

	public IEnumerator LoadSceneProgress(){
		SceneLoadAsync = SceneManager.LoadSceneAsync (SceneToLoad);
		// With activation off, Unity's reported progress stops at 0.9, which is why the loop below
		// treats 0.9 as finished.
		SceneLoadAsync.allowSceneActivation = false;
		TimeToShowBar = 0;
		while (!SceneLoadAsync.isDone) {
			TimeToShowBar += Time.deltaTime;
			if (!LoadingText.gameObject.activeSelf && TimeToShowBar > LoadDelay) {
				ActivateUI (true);
			}
			ProgressText.text = ((int)(SceneLoadAsync.progress * 100)).ToString () + "%";
			// Adding the difference to the current width sets the width to exactly progress times
			// ImageBarfactor.
			ProgressImageBar.rectTransform.sizeDelta += new Vector2 (
				((SceneLoadAsync.progress * ImageBarfactor) - ProgressImageBar.rectTransform.sizeDelta.x), 0);
			// The snap to full happens one frame after 0.9 is first seen.
			if (!StopLoading) {
				if (SceneLoadAsync.progress >= 0.9f) {
					StopLoading = true;
				}
			} else {
				ProgressImageBar.rectTransform.sizeDelta = FullImageBar.rectTransform.sizeDelta;
				ProgressText.text = "100%";
				StartCoroutine ("FadeUI");
				StopCoroutine ("LoadSceneProgress");
			}
			yield return null;
		}
		yield return null;
	}
	public IEnumerator FadeUI(){
		
		bool endFade = false;
		while (!endFade) {
			ProgressImageBar.color = FadeColor (ProgressImageBar.color, -1);
			FullImageBar.color = FadeColor (FullImageBar.color, -1);
			ProgressText.color = FadeColor (ProgressText.color, -1);
			LoadingText.color = FadeColor (LoadingText.color, -1);
			if (ProgressImageBar.color.a <= 0) {
				if (FullImageBar.color.a <= 0) {
					if (ProgressText.color.a <= 0) {
						if (LoadingText.color.a <= 0) {
							FadeControlRef.FadeIn = 2;
							ActivateUI (false);
							SceneLoadAsync.allowSceneActivation = true;

							StopCoroutine ("FadeUI");
						}
					}
				}
			}
			yield return null;
		}
	}
	public Color FadeColor(Color c, float fdir){
		// Alpha moves by 2 per second in the given direction, so a fully opaque widget fades out
		// in half a second.
		c.a += (fdir * 2.0f) * Time.deltaTime;
		return c;
	}
	public void ActivateUI(bool activate){
		ProgressImageBar.gameObject.SetActive (activate);
		FullImageBar.gameObject.SetActive (activate);
		ProgressText.gameObject.SetActive (activate);
		LoadingText.gameObject.SetActive (activate);
	}
}
