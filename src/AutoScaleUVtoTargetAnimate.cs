/*
 * Each frame this draws a six-point swaying line from StartPoint toward Target on the attached
 * LineRenderer, tiles the material's main texture along it, and moves fxEndPoint onto the line's
 * last point. The texture's X scale comes from Target's local position and its X offset from the
 * public offset field. The middle points sway on sine waves of Time.time, with an amplitude of 3%
 * of the start-to-target distance. OnDisable parks all six points at UnseenPos, so the
 * LineRenderer needs at least six positions.
 */
using UnityEngine;

internal class AutoScaleUVtoTargetAnimate : MonoBehaviour
{
    public GameObject   Target;
    public GameObject   StartPoint;
    public GameObject   fxEndPoint;
    public float        offset;
    private Vector2     OffsetVector = new Vector2(0, 0);
    /// <summary>
    /// Far-off point that OnDisable puts every line vertex on, which takes the line out of normal
    /// view.
    /// </summary>
    private Vector3     UnseenPos = new Vector3(-10000, -10000, -10000);
        
    // Use this for initialization
    void Start()
    {  

    }
    
    // Update is called once per frame
    void Update()
    {
        
        
        Vector2 size = new Vector2(0, 0);

        // Uses Target's local position length, not the start-to-target distance; for example, a
        // localPosition of (3,4,0) gives a scale of (5,1), so the texture repeats five times
        // across.
        size = new Vector2((Target.transform.localPosition.magnitude / 1), 1);
        
        OffsetVector = new Vector2(offset, 0);

        Vector3 dir = new Vector3((Target.transform.position.x - StartPoint.transform.position.x), (Target.transform.position.y - StartPoint.transform.position.y), (Target.transform.position.z - StartPoint.transform.position.z));

        float magnitude = dir.magnitude;

        renderer.material.SetTextureScale("_MainTex", size);
        renderer.material.SetTextureOffset("_MainTex", OffsetVector);

        LineRenderer line = GetComponent<LineRenderer>();
        Vector3 Position;

        Position = new Vector3(StartPoint.transform.position.x, StartPoint.transform.position.y, StartPoint.transform.position.z);
        // Point four fifths of the way from StartPoint to Target; a start at (0,0,0) and a target
        // at (10,0,0) give (8,0,0).
        Vector3 TargetJustBeforeEnd = new Vector3(StartPoint.transform.position.x + 4.0f * (Target.transform.position.x - StartPoint.transform.position.x) / 5.0f, StartPoint.transform.position.y + 4.0f * (Target.transform.position.y - StartPoint.transform.position.y) / 5.0f, StartPoint.transform.position.z + 4.0f * (Target.transform.position.z - StartPoint.transform.position.z) / 5.0f);
        // Midpoint of start and target, moved on each axis by a sine of a different frequency; a
        // distance of 10 gives a sway of up to ±0.3.
        Vector3 DeviateTop = new Vector3(
                                    Mathf.Sin(Time.time * 10.0f) * magnitude * 0.03f + (StartPoint.transform.position.x + (Target.transform.position.x - StartPoint.transform.position.x) / 2.0f),
                                    Mathf.Sin(Time.time * 5.0f) * magnitude * 0.03f + (StartPoint.transform.position.y + (Target.transform.position.y - StartPoint.transform.position.y) / 2.0f),
                                    Mathf.Sin(Time.time * 4.0f) * magnitude * 0.03f + (StartPoint.transform.position.z + (Target.transform.position.z - StartPoint.transform.position.z) / 2.0f));
        
        // The last point sways around Target itself, so the line's end and fxEndPoint wobble
        // around the target.
        Vector3 DeviateBottomTemp = new Vector3(
                                    -Mathf.Sin(Time.time * 5.0f) * magnitude * 0.03f + Target.transform.position.x,
                                    -Mathf.Sin(Time.time * 10.0f) * magnitude * 0.03f + Target.transform.position.y,
                                    -Mathf.Sin(Time.time * 10.0f) * magnitude * 0.03f + Target.transform.position.z);
        
        // Halfway between the start and the swaying midpoint, which puts it roughly at the first
        // quarter of the line.
        Vector3 DeviateBottomBeforeEnd = Position + (DeviateTop - Position) / 2.0f;
        Vector3 DeviateTopBeforeEnd = DeviateTop + (TargetJustBeforeEnd - DeviateTop) / 2.0f;
        
        // Vertices run start, quarter, mid, three-quarter area, four-fifths point and swaying end.
        line.SetPosition(0, Position);
        line.SetPosition(1, DeviateBottomBeforeEnd);
        line.SetPosition(2, DeviateTop);
        line.SetPosition(3, DeviateTopBeforeEnd);
        line.SetPosition(4, TargetJustBeforeEnd);
        line.SetPosition(5, DeviateBottomTemp);
        
        fxEndPoint.transform.position = DeviateBottomTemp;
    }
    
    void OnDisable()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        
        line.SetPosition(0, UnseenPos);
        line.SetPosition(1, UnseenPos);
        line.SetPosition(2, UnseenPos);
        line.SetPosition(3, UnseenPos);
        line.SetPosition(4, UnseenPos);
        line.SetPosition(5, UnseenPos);
    }

}
