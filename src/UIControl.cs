/*
 * Runs one screen's input and its two fades, with Index choosing the screen. Index 0 is the title,
 * where Z starts the game. Index 1 waits for Z once its message has faded in. Any other value
 * pages through Sprites with the arrow keys and leaves with Z. Fade drives the full-screen
 * FadeImage: -1 lowers its alpha and unpauses MazeCreator once clear, 1 raises it and loads a
 * scene once opaque, and 0 leaves it idle. Other scripts start a transition by setting Fade,
 * SceneToLoad and AddStage. MIFade does the same for MessageImage and sets WaitingMessageKey once
 * the message is fully shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIControl : MonoBehaviour
{
    public int Index;
    public Vector2 ScreenFactor;
    public int SpriteIndex;
    public Sprite[] Sprites;
    public float Fade;
    public float MIFade;
    public Image FadeImage;
    public Image MessageImage;
    public Image SlideImage;
    public int SceneToLoad;
    public bool WaitingMessageKey;
    public bool AddStage;

    // Start is called before the first frame update
    void Start()
    {
        // Every scene opens black and fades in.
        FadeImage.color = new Color(0, 0, 0, 1);
        Fade = -1;
    }

    // Update is called once per frame
    void Update()
    {  
        if(Index == 0)
        {
            if(Input.GetKeyDown(KeyCode.Z))
            {
                // Z is ignored while a fade is running, so a transition cannot be restarted.
                if(Fade == 0)
                {
                    Fade = 1;
                    // The stage is 1 unless a digit key is held with Z. The checks run from 0 to
                    // 9, so with 2 and 5 held, stage 5 wins.
                    MazeCreator.Stage = 1;

                    if (Input.GetKey(KeyCode.Alpha0))
                    {
                        MazeCreator.Stage = 0;
                    }
                    if (Input.GetKey(KeyCode.Alpha1))
                    {
                        MazeCreator.Stage = 1;
                    }
                    if (Input.GetKey(KeyCode.Alpha2))
                    {
                        MazeCreator.Stage = 2;
                    }
                    if (Input.GetKey(KeyCode.Alpha3))
                    {
                        MazeCreator.Stage = 3;
                    }
                    if (Input.GetKey(KeyCode.Alpha4))
                    {
                        MazeCreator.Stage = 4;
                    }
                    if (Input.GetKey(KeyCode.Alpha5))
                    {
                        MazeCreator.Stage = 5;
                    }
                    if (Input.GetKey(KeyCode.Alpha6))
                    {
                        MazeCreator.Stage = 6;
                    }
                    if (Input.GetKey(KeyCode.Alpha7))
                    {
                        MazeCreator.Stage = 7;
                    }
                    if (Input.GetKey(KeyCode.Alpha8))
                    {
                        MazeCreator.Stage = 8;
                    }
                    if (Input.GetKey(KeyCode.Alpha9))
                    {
                        MazeCreator.Stage = 9;
                    }
                }
            }
        }
        else
        {
            if(Index == 1)
            {
                if (WaitingMessageKey)
                {
                    if (Input.GetKeyDown(KeyCode.Z))
                    {
                        if (Fade == 0)
                        {
                            Fade = 1;
                        }
                    }
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    SpriteIndex--;

                    // Left clamps at the first slide. Right on the last slide keeps the index and
                    // leaves the sprite as it is.
                    if (SpriteIndex < 0)
                    {
                        SpriteIndex = 0;
                    }

                    SlideImage.sprite = Sprites[SpriteIndex];
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.RightArrow))
                    {
                        SpriteIndex++;

                        if (SpriteIndex >= Sprites.Length)
                        {
                            SpriteIndex = Sprites.Length - 1;
                        }
                        else
                        {
                            SlideImage.sprite = Sprites[SpriteIndex];
                        }
                    }
                    else
                    {
                        if (Input.GetKeyDown(KeyCode.Z))
                        {
                            if (Fade == 0)
                            {
                                Fade = 1;
                            }
                        }
                    }
                }
            }
        }

        if (Fade != 0)
        {
            Color TempColor = FadeImage.color;
            // Alpha changes by 2 per second, so a full fade takes half a second: at 60 fps that is
            // about 0.033 per frame over 30 frames.
            TempColor.a += Fade * 2 * Time.deltaTime;

            if (TempColor.a <= 0)
            {
                Fade = 0;
                MazeCreator.Pause = false;
            }
            else
            {
                if (TempColor.a >= 1)
                {
                    // The stage is raised here only, once, when the fade-out finishes, however
                    // many frames AddStage was set for.
                    if (AddStage)
                    {
                        MazeCreator.Stage++;
                        AddStage = false;
                    }

                    // From the scene with build index 3, the fade always goes to scene 0, whatever
                    // SceneToLoad holds.
                    if (SceneManager.GetActiveScene().buildIndex != 3)
                    {
                        SceneManager.LoadScene(SceneToLoad);
                    }
                    else
                    {
                        SceneManager.LoadScene(0);
                    }
                        
                }
            }

            FadeImage.color = TempColor;
        }

        if (MIFade != 0)
        {
            Color TempColor = MessageImage.color;
            TempColor.a += MIFade * 2 * Time.deltaTime;

            if (TempColor.a <= 0)
            {
                MIFade = 0;
            }
            else
            {
                // An Index 1 screen accepts Z only after its message is fully shown.
                if (TempColor.a >= 1)
                {
                    WaitingMessageKey = true;
                    MIFade = 0;
                }
            }

            MessageImage.color = TempColor;
        }
    }

    /// <summary>
    /// Scales the mouse position and the button box into a 1024x768 frame. A left click counts when
    /// the pointer lies within w of x and within h of y, so the box is 2w wide and 2h high around
    /// (x, y).
    /// </summary>
    void GetMousePressed(float x, float y, float w, float h, int action)
    {
        if (Input.GetMouseButtonDown(0))
        {
            ScreenFactor.x = 1024.0f / Screen.width;
            ScreenFactor.y = 768.0f / Screen.height;

            float xreal;
            float yreal;

            xreal = Input.mousePosition.x * ScreenFactor.x;
            yreal = Input.mousePosition.y * ScreenFactor.y;

            float x0;
            float y0;
            float wMax;
            float hMax;

            x0 = x * ScreenFactor.x;
            y0 = y * ScreenFactor.y;

            wMax = w * ScreenFactor.x;
            hMax = h * ScreenFactor.y;

            if((Mathf.Abs(xreal - x0)) < wMax && (Mathf.Abs(yreal - y0)) < hMax)
            {
                SetAction(action);
            }
        }
    }

    /// <summary>
    /// Actions 0 and 1 only print to the console; 2 and 3 do nothing.
    /// </summary>
    void SetAction(int action)
    {
        switch(action)
        {
            case 0:
                print("b1 clicked");
                break;

            case 1:
                print("b2 clicked");
                break;

            case 2:
                break;

            case 3:
                break;
        }
    }
}
