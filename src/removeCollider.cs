using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Removes this object's collider when the scene starts, so it stays visible but takes no part in
/// collisions.
/// </summary>
public class removeCollider : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Destroy(GetComponent<Collider>());
    }

    // Update is called once per frame
    void Update()
    {
    }
}
