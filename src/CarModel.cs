using System;
using EasyEditor;
using UnityEngine;

/// <summary>
/// Editor asset naming the parts of a car model by path and linking its CarMesh.
/// </summary>
public class CarModel : ScriptableObject 
{
    /// <summary>
    /// Root of car mesh
    /// </summary>
    [ReadOnly]
    [SerializeField]
    [Inspector(group = "Model")]
    private GameObject m_Model;

    /// <summary>
    /// Whether car mesh used texture or vertex colors
    /// </summary>
    [SerializeField]
    private CarModelType m_ModelType;

    /// <summary>
    /// Relative path to object in transform heirarchy of mesh
    /// that is the body of the car.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private string m_Body;
    /// <summary>
    /// Relative paths to game objects in heirarchy that are
    /// wheel meshes.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private WheelPair[] m_Wheels;
    /// <summary>
    /// Physical mesh defintiion for car.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private CarMesh m_CarMesh;

    public enum CarModelType
    {
        Textured,
        VertexColored
    }
    
    /// <summary>
    /// The array is only reallocated when it has fewer than two pairs; longer arrays keep their
    /// size, but their null slots are still filled.
    /// </summary>
    public void PrepareWheels(int numPairs)
    {
        // Prepare wheels if there aren't any
        if (m_Wheels == null || m_Wheels.Length < 2)
        {
            // allocate wheels
            WheelPair[] wheels = new WheelPair[numPairs];

            // copy old wheel structures
            if (m_Wheels != null)
            {
                // Assumes numPairs is at least the old length, or this copy overflows the new
                // array.
                for (int i = 0; i < m_Wheels.Length; i++)
                {
                    wheels[i] = m_Wheels[i];
                }
            }

            // Set to new array
            m_Wheels = wheels;
        }

        for (int i = 0; i < m_Wheels.Length; i++)
        {
            if (m_Wheels[i] == null)
            {
                m_Wheels[i] = new WheelPair();
            }
        }
    }

    
    /// <summary>
    /// Any material with a main texture marks the model as textured; otherwise it is vertex
    /// colored.
    /// </summary>
    private void PickModelTypeFromModel()
    {
        if (m_Model == null)
        {
            return;
        }

        bool useColors = false;

        MeshRenderer[] renderers = m_Model.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            foreach (Material mtl in renderer.sharedMaterials)
            {
                if (mtl != null && mtl.mainTexture != null)
                {
                    useColors = true;
                    // Only the inner loop ends here; the outer loop keeps checking, which does not
                    // change the result.
                    break;
                }
            }
        }

        m_ModelType = useColors ? CarModelType.Textured : CarModelType.VertexColored;
    }

    /// <summary>
    /// Sets the car model object. If setting a model that
    /// follows our strict car model structure, we reset
    /// the data.
    /// </summary>
    /// <param name="model">Root GameObject for car model.</param>
    public void _SetModelRoot(GameObject model)
    {
        // Reassigning the same model keeps custom paths instead of resetting them.
        if (m_Model == model)
        {
            return;
        }

        // Store new model, recreate properties
        m_Model = model;
        m_Body = "Body";
        // Cleared so PrepareWheels builds exactly two fresh pairs.
        m_Wheels = null;

        PrepareWheels(2);

        // Default names for front (pair 0) and back (pair 1) wheels; models must use these child
        // names.
        m_Wheels[0].left = "WheelFL";
        m_Wheels[0].right = "WheelFR";
        m_Wheels[1].left = "WheelBL";
        m_Wheels[1].right = "WheelBR";

        PickModelTypeFromModel();
    }

    public void _SetCarMesh(CarMesh mesh)
    {
        this.m_CarMesh = mesh;
    }

    public GameObject ModelRoot
    {
        get
        {
            return m_Model;
        }
    }

    public Transform RootTransform
    {
        get
        {
            if (m_Model == null)
            {
                return null;
            }
            return m_Model.GetComponent<Transform>();
        }
    }

    public string Body
    {
        get
        {
            return m_Body;
        }
        set
        {
            m_Body = value;
        }
    }

    public WheelPair[] Wheels
    {
        get
        {
            return m_Wheels;
        }
    }

    public CarMesh Mesh
    {
        get
        {
            return this.m_CarMesh;
        }
    }

    public CarModelType ModelType
    {
        get
        {
            return m_ModelType;
        }
    }

    public Transform GetTransform(string name)
    {
        // Returns null for an empty name or a missing model, never the root itself.
        if (string.IsNullOrEmpty(name) || RootTransform == null)
        {
            return null;
        }
        return RootTransform.Find(name);
    }

    /// <summary>
    /// Does not assert; it returns null just like GetTransform.
    /// </summary>
    public Transform AssertTransform(string name)
    {
        return GetTransform(name);
    }

    [System.Serializable]
    public class WheelPair
    {
        public string left;
        public string right;
        public float radius;
    }
}
