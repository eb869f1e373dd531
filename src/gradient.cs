/*
 * Recolours a UI mesh with a vertical gradient. It finds the lowest and highest vertex Y, then
 * lerps each vertex from bottomColor to topColor by its height fraction. If a Text component sits
 * on the same object, its alpha replaces the gradient alpha.
 */
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseVertexEffect
{
	[SerializeField]
    private Color32 topColor = Color.white;

	[SerializeField]
    private Color32 bottomColor = Color.black;

    /// <summary>
    /// Looked up lazily on the first modification and reused after that.
    /// </summary>
    Text            alfaHolder;

    public override void ModifyVertices(List<UIVertex> vertexList)
	{
		if (!IsActive() || vertexList.Count == 0)
		{
			return;
		}

        if( alfaHolder == null )
        {
            alfaHolder = gameObject.GetComponent< Text >();
        }

		int count = vertexList.Count;
        float bottomY = vertexList[0].position.y;
        float topY = vertexList[0].position.y;
		// The first vertex seeds both bounds, so the else-if is enough.
		for (int i = 1; i < count; i++)
		{
			float y = vertexList[i].position.y;
			if (y > topY)
			{
				topY = y;
			}
			else if (y < bottomY)
			{
				bottomY = y;
			}
		}

		var uiElementHeight = topY - bottomY;

		for (int i = 0; i < count; i++)
		{
            UIVertex uiVertex = vertexList[i];

            // With bottomY 0 and topY 20, a vertex at y 5 gets t = 0.25, a quarter of the way
            // toward topColor.
            uiVertex.color = Color32.Lerp(bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
            
            if( alfaHolder != null )
            {
                // Text alpha 0.5 becomes byte 127.
                uiVertex.color.a = (byte)(alfaHolder.color.a * 255.0f);
            }
            vertexList[i] = uiVertex;            
        }
	}
}
