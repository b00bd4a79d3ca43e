/*
 * Keeps an orthographic camera following Target at one world unit per screen pixel, held inside
 * the stage size read from PCRef. Start, and Update after any window resize, call
 * ActualizeResolution. It sets the orthographic size and the StageBorders rectangle that Update
 * clamps to. In play mode Update moves the camera by a fractional approach or by a fixed speed per
 * axis, then rounds to whole units and pins z at -10. In edit mode it only snaps onto the target
 * when StartAtTarget is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Camera2D : MonoBehaviour
{
	private Camera CameraSelf;
	public Transform Target;
    public PlatformControler2D PCRef;
	public bool SmoothTranslate;
	public bool StartAtTarget;
	float CurrentResolution;
	/// <summary>
	/// Not a usual Rect: the Clamp calls read x and y as the lowest camera centre and width and
	/// height as the highest.
	/// </summary>
	Rect StageBorders;
	public float TranslateSpeed;
	public float SmoothTranslateSpeed;
	Vector3 Position;
	
	
	// Use this for initialization
	void Start()
	{
		if(!CameraSelf)
		{
			CameraSelf = GetComponent<Camera>();
		}

		ActualizeResolution();

		if(StartAtTarget)
		{
			Position.x = Mathf.RoundToInt(Target.transform.position.x);
			Position.y = Mathf.RoundToInt(Target.transform.position.y);
			transform.position = Position;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Application.isPlaying)
		{
			if(SmoothTranslate)
			{
				transform.Translate((Target.transform.position - transform.position) * Time.deltaTime * SmoothTranslateSpeed);
				Position = transform.position;
			}
			else
			{
				Position = transform.position;

				// Steps toward the target at TranslateSpeed per second and snaps onto it if the
				// step overshoots. When target and camera already match, the else branch steps
				// past and snaps straight back.
				if(Target.transform.position.x < Position.x)
				{
					Position.x -= TranslateSpeed * Time.deltaTime;

					if(Target.transform.position.x > Position.x)
					{
						Position.x = Target.transform.position.x;
					}
				}
				else
				{
					Position.x += TranslateSpeed * Time.deltaTime;

					if(Target.transform.position.x < Position.x)
					{
						Position.x = Target.transform.position.x;
					}
				}

				if(Target.transform.position.y < Position.y)
				{
					Position.y -= TranslateSpeed * Time.deltaTime;

					if(Target.transform.position.y > Position.y)
					{
						Position.y = Target.transform.position.y;
					}
				}
				else
				{
					Position.y += TranslateSpeed * Time.deltaTime;

					if(Target.transform.position.y < Position.y)
					{
						Position.y = Target.transform.position.y;
					}
				}
			}

			Position.x = Mathf.RoundToInt(Mathf.Clamp(Position.x, StageBorders.x, StageBorders.width));
			Position.y = Mathf.RoundToInt(Mathf.Clamp(Position.y, StageBorders.y, StageBorders.height));
			Position.z = -10;

			if(SmoothTranslate)
			{
				// Close to the target, the fractional approach would keep creeping by tiny
				// amounts, so within 2 units the camera is pinned to the rounded target.
				if(Mathf.Abs(Position.x - Target.transform.position.x) <= 2)
				{
					Position.x = Mathf.RoundToInt(Target.transform.position.x);
				}

				if(Mathf.Abs(Position.y - Target.transform.position.y) <= 2)
				{
					Position.y = Mathf.RoundToInt(Target.transform.position.y);
				}
			}
			
			transform.position = Position;

			// Rechecks every frame so a window resize, in height or width, resets the size and borders.
			if(CurrentResolution != Screen.height * 0.5f || StageBorders.x != Screen.width * 0.5f)
			{
				ActualizeResolution();
			}
		}
		else
		{
			if(StartAtTarget)
			{
				Position.x = Mathf.RoundToInt(Target.transform.position.x);
				Position.y = Mathf.RoundToInt(Target.transform.position.y);
				Position.z = -10;
				transform.position = Position;
			}
		}
	}

	void ActualizeResolution()
	{
		CameraSelf.orthographicSize = Screen.height * 0.5f;
		CurrentResolution = CameraSelf.orthographicSize;

		// Example: an 800x600 window and a 2000x1000 stage give a centre range of 400 to 1600 in x
		// and 300 to 700 in y.
		StageBorders = new Rect(Screen.width * 0.5f, Screen.height * 0.5f, PCRef.StageSize.x - Screen.width * 0.5f, PCRef.StageSize.y - Screen.height * 0.5f);
	}
}
