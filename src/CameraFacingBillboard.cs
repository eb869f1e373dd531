/*
 * Caches its own transform at Start and, each frame, looks up a camera through Utils3D.FindCamera.
 */
using UnityEngine;

internal class CameraFacingBillboard : MonoBehaviour
{
    private Transform cachedTransform;
  
    void Start()
    {
        cachedTransform = transform;
    }
   
    void Update()
    {
        GameObject 	goCamera = Utils3D.FindCamera();
		
        if (goCamera != null)
        {
        }
    }
}
