/*
 * At start, merges the meshes of all child MeshFilters into one new mesh on this object and hides
 * the children.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CombineMeshes : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		var meshFilters = GetComponentsInChildren<MeshFilter>();
		var combine = new CombineInstance[meshFilters.Length];

		for (int i = 0; i < meshFilters.Length; i++)
		{
			combine[i].mesh      = meshFilters[i].sharedMesh;
			combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
			// GetComponentsInChildren includes this object's own filter, so it is deactivated here
			// too and reactivated below.
			meshFilters[i].gameObject.SetActive(false);
		}
		transform.GetComponent<MeshFilter>().mesh = new Mesh();
		transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		transform.gameObject.SetActive(true);
	}
}
