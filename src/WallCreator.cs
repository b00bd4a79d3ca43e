/*
 * Builds a grid of walls when Generate is ticked, also in edit mode. It clears all children,
 * places wall prefabs on cell edges and optional corner prefabs on grid points, then clears
 * Generate so the build runs once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WallCreator : MonoBehaviour
{
	public bool Generate;
	public Vector2 CellCount = new Vector2(1, 1);
	public Vector3 StartPosition = new Vector3(0, 0, 0);
	public float CellSize = 100f;
	public GameObject[] WallInstances;
	public bool FillCorners;
	public GameObject[] CornerInstances;
	public float RandomAmount;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
		if (Generate) {
			// The cap stops the clearing loop after 100000 removals.
			for (int i = 0; transform.childCount > 0 && i < 100000; i++) {
				DestroyImmediate (transform.GetChild (0).gameObject);
			}

			for (int x = 0; x < CellCount.x; x++) {
				for (int z = 0; z < CellCount.y+1; z++) {
					// Border rows always get a wall. An interior edge gets one when a random float
					// in [0, RandomAmount] is below 1, so RandomAmount 4 gives about one in four.
					if (Random.Range (0, RandomAmount) < 1 || z == 0 || z == CellCount.y) {
						GameObject gb = Instantiate (WallInstances [Random.Range (0, WallInstances.Length)], transform);
						gb.transform.position = new Vector3 (StartPosition.x + x * CellSize, StartPosition.y, StartPosition.z + z * CellSize);
					}
				}
			}
			for (int x = 0; x < CellCount.x+1; x++) {
				for (int z = 0; z < CellCount.y; z++) {
					if (Random.Range (0, RandomAmount) < 1 || x == 0 || x == CellCount.x) {
						GameObject gb = Instantiate (WallInstances [Random.Range (0, WallInstances.Length)], transform);
						gb.transform.position = new Vector3 (StartPosition.x + x * CellSize, StartPosition.y, StartPosition.z + z * CellSize);
						gb.transform.Rotate (0, 90, 0);
					}
				}
			}
			if (FillCorners) {
				// CellCount (2, 3) gives 3 × 4 = 12 corners.
				for (int x = 0; x < CellCount.x+1; x++) {
					for (int z = 0; z < CellCount.y+1; z++) {
						GameObject gb = Instantiate (CornerInstances [Random.Range (0, CornerInstances.Length)], transform);
						gb.transform.position = new Vector3 (StartPosition.x + x * CellSize, StartPosition.y, StartPosition.z + z * CellSize);
					}
				}
			}
			Generate = false;
		}
    }
}
