/*
 * Builds a hidden photo section that captures the main camera's view into a render texture and
 * shows it on a plane. The section holds a plane textured with that texture, a camera copying the
 * main camera's placement, a dim directional light and a holder transform. MakeFrame enables the
 * capture camera and raises flags. Update, driven every frame by its owner, then renders once,
 * swaps the camera off and the plane and light on, and raises OnFrameReady. SetDefaults hides
 * everything again except the holder.
 */
using UnityEngine;

class PhotoMaster
{
	// general constants
	const string _NAME_SCT = "PhotoSection";
	const string _NAME_PLN = "PhotoPlane";
	const string _NAME_CMR = "PhotoCamera";
	const string _NAME_LGH = "PhotoLight";
	const string _NAME_HLD = "PhotoHolder";
	const int _SIZE_NATIVE_W = 1536;
	const int _SIZE_NATIVE_H = 2048;
	const float _MAGIC_DIGIT_CORRECTION_POS = 1.4f;
	/// <summary>
	/// With a value of 1 the counter goes from 0 to 1 on the first Update after MakeFrame, so the
	/// capture happens on that same call.
	/// </summary>
	const int _SHUTTER_CNT = 1;
	const int _BOSS_IDX = 0;
	
	// private members
	RenderTexture _rendTx;
	GameObject _section;
	GameObject _plane;
	GameObject _light;
	GameObject _camera;
	GameObject _holder;
	int _counterShutter;
	bool _makingFrame = false;
	bool _inPhoto = false;
	
	#region Public methods
	public PhotoMaster()
	{
		Init ();
	}
	
	public event System.EventHandler OnFrameReady;
	#endregion // Public methods
	
	#region Private methods
	void Init()
	{
		// 1. Create a holding section for objects (section)
		_section = new GameObject(_NAME_SCT);
		// place section it near the camera brother
		_section.transform.parent = Utils3D.FindCamera().transform.parent;
		
		// 2. create a RenderTexture object
		_rendTx = new RenderTexture(_SIZE_NATIVE_W, _SIZE_NATIVE_H, 16, RenderTextureFormat.ARGB32);
		_rendTx.Create();
		
		// 3. create a plane (with RenderTexture as texture)
		_plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		_plane.name = _NAME_PLN;
		_plane.transform.parent = _section.transform;
		_plane.transform.position = new Vector3(0.0f, -22.1f, -22.4f);
		_plane.transform.rotation = Quaternion.Euler(83.0f, 180.0f, 0.0f);
		_plane.transform.localScale = new Vector3(5.75f, 1.0f, 7.675f);
		Material mat = new Material(Shader.Find("Diffuse"));
		mat.SetTexture("_MainTex", _rendTx);
		// The plane displays whatever the capture camera last rendered into _rendTx.
		_plane.renderer.material = mat; 
		
		// 4. create a camera (look at the plane)
		_camera = new GameObject(_NAME_CMR);
		_camera.transform.parent = _section.transform;
		Camera cmrR = _camera.AddComponent(typeof(Camera)) as Camera;
		Camera cmrSrc = Utils3D.FindCamera().GetComponent<Camera>();
		// Copying rect, position and rotation makes the captured image match what the main camera
		// shows.
		cmrR.pixelRect = cmrSrc.pixelRect;
		_camera.transform.position = cmrSrc.transform.position;
		_camera.transform.rotation = cmrSrc.transform.rotation;
		cmrR.targetTexture = _rendTx;
		// Only the BOSS, UI and DEFAULT layers are captured; adding the bits equals OR-ing them as
		// long as the three indices differ.
		cmrR.cullingMask = (1 << (int)LayerIndex.BOSS) + (1 << (int)LayerIndex.UI) + (1<< (int)LayerIndex.DEFAULT);
		
		// 5. create a light object
		_light = new GameObject(_NAME_LGH);
		_light.transform.parent = _section.transform;
		Light lgh = _light.AddComponent(typeof(Light)) as Light;
		lgh.type = LightType.Directional;
		lgh.intensity = 0.08f;
		
		// 6. create a holder object
		_holder = new GameObject(_NAME_HLD);
		_holder.transform.parent = _section.transform;
		_holder.transform.position = new Vector3(0.0f, -3.0f, -35.6f);
		_holder.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
		// The plane, light and capture camera stay inactive until MakeFrame and Update run.
		SetDefaults();
	}
	public void SetDefaults()
	{
		_light.SetActive(false);
		_plane.SetActive(false);
		_camera.SetActive(false);
		_holder.SetActive(true);
		
		_inPhoto = false;
	}
	
	public bool inPhoto
	{
		get { return _inPhoto; }
	}
	
	public void MakeFrame()
	{
		_camera.SetActive(true);
		_makingFrame = true;
		// _inPhoto stays true after the frame is shown, until SetDefaults clears it.
		_inPhoto = true;
	}
	
	public void UpdateHolderPosition(Vector3 pos)
	{
		// The holder sits slightly further along z than the given position.
		_holder.transform.position = new Vector3(pos.x, pos.y, pos.z + _MAGIC_DIGIT_CORRECTION_POS);
	}
	public Transform getHolder()
	{
		return _holder.transform;
	}
	#endregion // Private methods
	
	// must be called from Update method of Unity3D object 
	public void Update()
	{
		if (_makingFrame)
		{
			_counterShutter++;
			if (_counterShutter >= _SHUTTER_CNT)
			{
				// The explicit Render fills _rendTx before the camera is deactivated, so the plane
				// shows the final frame.
				_camera.GetComponent<Camera>().Render();
				_camera.SetActive(false);
				_plane.SetActive(true);
				_light.SetActive(true);
				
				// Resetting lets the next MakeFrame wait the full shutter count again.
				_counterShutter = 0;
				_makingFrame = false;
				if (OnFrameReady != null)
					OnFrameReady(this, System.EventArgs.Empty);
			}
		}
	}
}
