/*
 * Grid scatter tool that runs in the editor as well as in play. Ticking InstantiateObject makes
 * the next Update destroy every child of InstanceList and refill it with a CubeSize grid of clones
 * spaced by InstanceSpace. Prefabs come from Instances, taken in order or at random. Each clone
 * can have its mesh swapped, a tint set through a property block, and its scale, height, position
 * and rotation randomised. Both InstantiateObject and ResetObjects act as one-shot buttons that
 * Update clears after use, and MScale also drives ambient light intensity every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CombineMeshes : MonoBehaviour
{
    //Option Vars
    public bool InstantiateObject;
    /// <summary>
    /// One-shot flag: the next Update destroys all children of InstanceList and clears this flag.
    /// </summary>
    public bool ResetObjects;

    #region Options

    public bool RandomColor;
    /// <summary>
    /// When set, this wins over RandomColor: the per-channel branch is skipped and one random value
    /// feeds all three channels.
    /// </summary>
    public bool RandomColorBlackWhite;
    /// <summary>
    /// Upper clamp for random tint channels, with x, y and z used for red, green and blue.
    /// </summary>
    public Vector3 RandomColorMaxValue;

    public bool RandomRotation;
    public bool RandomScale;
    /// <summary>
    /// When set, each clone after the first takes a random prefab instead of cycling through
    /// Instances in order.
    /// </summary>
    public bool RandomInstance;
    public bool RandomPosition;

    /// <summary>
    /// Replaces each clone's y with its row offset plus half its localScale.y, so its base sits on
    /// the row height; StartPosition.y and centering are dropped on that axis.
    /// </summary>
    public bool FromBase;

    public bool CustomMeshes;
    public bool RandomMeshes;

    public bool CreateFromCenter;

    /// <summary>
    /// Lower bound of the random scale factor; it is also written to
    /// RenderSettings.ambientIntensity every frame.
    /// </summary>
    [Range(0, 2)]
    public float MScale;

    /// <summary>
    /// Upper bound of the random scale factor.
    /// </summary>
    [Range(0, 2)]
    public float Scale;

    public Vector3 StartPosition;
    public Vector3 PositionRandomAmount;

    /// <summary>
    /// Clone count per axis; a zero or negative value on any axis produces no clones.
    /// </summary>
    public Vector3Int CubeSize;
    public float InstanceSpace;

    /// <summary>
    /// Parent of every clone and required for generation; each generate or reset destroys all of
    /// its children.
    /// </summary>
    public Transform InstanceList;
    MeshRenderer InstanceMeshRender;
    #endregion

    //Objects to Be Instanced
    public GameObject[] Instances;

    //Mesh to chenge before instance
    MeshFilter InstanceMeshFilter;
    /// <summary>
    /// Used only when CustomMeshes is set; replaces each clone's MeshFilter mesh, either at random
    /// or cycling in order.
    /// </summary>
    public Mesh[] Meshes;
    public int[] MeshList;

    void Start ()
    {
		
	}

    void Update()
    {
        RenderSettings.ambientIntensity = MScale;

        if (InstantiateObject && Instances.Length > 0 && InstanceList)
        {
            // Clears the previous batch so repeated generation replaces clones instead of piling
            // them up.
            ResetList();

            // Keeps MScale no higher than Scale, the two ends of the random scale range.
            if (MScale > Scale)
            {
                MScale = Scale;
            }

            // CurIndex picks the prefab and CombinedIndex picks the mesh in ordered mode; each
            // wraps to 0 at the end of its array.
            int CurIndex = 0;
            int CombinedIndex = 0;

            Vector3 Temp = Vector3.zero;

            // Centering shifts the StartPosition field itself, so it is saved here and restored
            // after the loops; without that, every generate would drift further.
            Vector3 TempBasePos = StartPosition;

            //Translate to Center
            if (CreateFromCenter)
            {
                // Moves the start back by half the grid's span, e.g. 4 cells at spacing 10 start at
                // -15 and end at +15.
                StartPosition.x -= InstanceSpace * (CubeSize.x - 1) * 0.5f;
                StartPosition.y -= InstanceSpace * (CubeSize.y - 1) * 0.5f;
                StartPosition.z -= InstanceSpace * (CubeSize.z - 1) * 0.5f;
            }

            // The loops run x, then y, then z, so the cycles advance fastest along z. With two
            // prefabs A and B and CubeSize.z of 3, a row is A, B, A and the next row starts at B.
            for (int i = 0; i < CubeSize.x; i++)
            {
                Temp.x = i * InstanceSpace;

                for (int j = 0; j < CubeSize.y; j++)
                {
                    Temp.y = j * InstanceSpace;

                    for (int k = 0; k < CubeSize.z; k++)
                    {
                        Temp.z = k * InstanceSpace;

                        //Create Object
                        GameObject TempInstance = Instantiate(Instances[CurIndex],
                            StartPosition + Temp,
                            Instances[CurIndex].transform.rotation,
                            InstanceList);

                        //Mesh
                        if (CustomMeshes && Meshes.Length > 0)
                        {
                            InstanceMeshFilter = TempInstance.GetComponent<MeshFilter>();

                            if (RandomMeshes)
                            {
                                InstanceMeshFilter.mesh = Meshes[Random.Range(0, Meshes.Length)];
                            }
                            else
                            {
                                // Ordered mode advances per clone, independently of the prefab
                                // index; for example, three meshes give 0, 1, 2, 0, and so on.
                                InstanceMeshFilter.mesh = Meshes[CombinedIndex];

                                CombinedIndex++;
                                if (CombinedIndex >= Meshes.Length)
                                {
                                    CombinedIndex = 0;
                                }
                            }
                        }

                        //Random color
                        if (RandomColor && !RandomColorBlackWhite)
                        {
                            //Make Property coler
                            MaterialPropertyBlock materialProperties = new MaterialPropertyBlock();

                            // A property block sets "_TintColor" per renderer without making a
                            // material per clone. Random.value in 0..1 is capped per channel, so
                            // with a cap of 0.5 any roll above 0.5 becomes 0.5.
                            materialProperties.SetColor("_TintColor",
                                new Color(
                                Mathf.Clamp(Random.value, 0.0f, RandomColorMaxValue.x),
                                Mathf.Clamp(Random.value, 0.0f, RandomColorMaxValue.y),
                                Mathf.Clamp(Random.value, 0.0f, RandomColorMaxValue.z)));

                            //Get Mesh Render
                            InstanceMeshRender = TempInstance.GetComponent<MeshRenderer>();

                            //Set Property Color
                            InstanceMeshRender.SetPropertyBlock(materialProperties);
                        }

                        if (RandomColorBlackWhite)
                        {
                            //Make Property coler
                            MaterialPropertyBlock materialProperties = new MaterialPropertyBlock();

                            // One value shared by all channels gives a grey, unless the
                            // per-channel caps cut the channels differently.
                            float Value = Random.value;

                            materialProperties.SetColor("_TintColor",
                                new Color(
                                Mathf.Clamp(Value, 0.0f, RandomColorMaxValue.x),
                                Mathf.Clamp(Value, 0.0f, RandomColorMaxValue.y),
                                Mathf.Clamp(Value, 0.0f, RandomColorMaxValue.z)));

                            //Get Mesh Render
                            InstanceMeshRender = TempInstance.GetComponent<MeshRenderer>();

                            //Set Property Color
                            InstanceMeshRender.SetPropertyBlock(materialProperties);
                        }

                        if (RandomScale)
                        {
                            // Multiplies the prefab's own scale; for example, (2, 2, 2) with a
                            // factor of 0.5 becomes (1, 1, 1).
                            TempInstance.transform.localScale *= Random.Range(MScale, Scale);
                        }

                        if (FromBase)
                        {
                            Vector3 TempPos = TempInstance.transform.position;
                            // Runs after scaling, so it uses the final height. For example, row j
                            // = 2 at spacing 10 with scale y of 4 gives y = 20 + 2 = 22.
                            TempPos.y = Temp.y + TempInstance.transform.localScale.y * 0.5f;
                            TempInstance.transform.position = TempPos;
                        }

                        if (RandomPosition)
                        {
                            // Adds an offset in [-amount, amount] per axis. It is applied after
                            // FromBase, so it can move a base-aligned clone off its row.
                            Vector3 TempPos = PositionRandomAmount;

                            TempPos.x = Random.Range(-PositionRandomAmount.x, PositionRandomAmount.x);
                            TempPos.y = Random.Range(-PositionRandomAmount.y, PositionRandomAmount.y);
                            TempPos.z = Random.Range(-PositionRandomAmount.z, PositionRandomAmount.z);

                            TempInstance.transform.position += TempPos;
                        }

                        if (RandomRotation)
                        {
                            // The int overload of Random.Range gives whole degrees from 0 to 359
                            // on each axis.
                            TempInstance.transform.eulerAngles = new Vector3(
                                Random.Range(0, 360),
                                Random.Range(0, 360),
                                Random.Range(0, 360));
                        }

                        //RandomIntance
                        if (!RandomInstance)
                        {
                            CurIndex++;
                            if (CurIndex >= Instances.Length)
                            {
                                CurIndex = 0;
                            }
                        }
                        else
                        {
                            // Chooses the prefab for the next clone; the first clone always uses
                            // Instances[0].
                            CurIndex = Random.Range(0, Instances.Length);
                        }
                    }
                }
            }

            StartPosition = TempBasePos;
            // Clearing the flag makes generation run once per tick of the checkbox.
            InstantiateObject = false;
        }
        else
        {
            Debug.Log("error");
        }

        if (ResetObjects)
        {
            ResetList();
            ResetObjects = false;
        }
    }

    /// <summary>
    /// Children are first copied to a list because destroying them while enumerating the Transform
    /// would change the set mid-loop. DestroyImmediate is used because Destroy is deferred and
    /// refused in edit mode.
    /// </summary>
    void ResetList()
    {
        List<GameObject> TempList = new List<GameObject>();

        foreach (Transform child in InstanceList)
        {
            TempList.Add(child.gameObject);
        }

        for (int i = 0; i < TempList.Count; i++)
        {
            DestroyImmediate(TempList[i], false);
        }
    }
}
