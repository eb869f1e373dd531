/*
 * A vertex effect for legacy UI Text that widens letter spacing. It shifts each character's four
 * vertices to the right by spacing times the letter's index within its line, with spacing measured
 * in hundredths of the font size. Centered lines are moved back by half of their added width, and
 * right-aligned lines by all of it, so the alignment holds.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
	class LetterSpacing : BaseVertexEffect
	{
		[SerializeField]
		private float m_spacing = 0f;
		
		protected LetterSpacing()
		{
		}
		
		public float spacing
		{
			get { return m_spacing; }
			// Marking the vertices dirty makes the Graphic rebuild its mesh, which runs
			// ModifyVertices again.
			set
			{
				if (m_spacing == value)
					return;
				m_spacing = value;
				if (graphic != null)
				{
					graphic.SetVerticesDirty();
				}	
			}
		}
		
		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;
			
			var text = GetComponent<Text>();
			if (text == null)
			{
				Debug.LogWarning("LetterSpacing: Missing Text component");
				return;
			}
			var strs = text.text.Split('\n');
			
			//if we have multiple text lines below each other
			Vector3 vert;
			//we need to know how many letters in total we passed on the last line
			
			float multipliedSpacing = (spacing * text.fontSize) / 100;
			float alignByGeometry = 0;

			int character = 0;
			
			switch (text.alignment)
			{
				case TextAnchor.LowerLeft:
				case TextAnchor.MiddleLeft:
				case TextAnchor.UpperLeft:
					alignByGeometry = 0;
					break;
				case TextAnchor.LowerCenter:
				case TextAnchor.MiddleCenter:
				case TextAnchor.UpperCenter:
					alignByGeometry = 0.5f;
					break;
				case TextAnchor.LowerRight:
				case TextAnchor.MiddleRight:
				case TextAnchor.UpperRight:
					alignByGeometry = 1;
					break;
					
			}
			
			for (int i = 0; i < strs.Length; i++)
			{
				var displayText = strs[i];
				// Example: spacing 10 at font size 40 gives 4 units per letter. A centered
				// 5-letter line gets an offset of (5 - 1) * 4 * 0.5 = 8, so its letters move by
				// -8, -4, 0, 4 and 8.
				var xOffset = (displayText.Length - 1) * multipliedSpacing * alignByGeometry;
				
				for (int j = 0; j < displayText.Length; j++)
				{
					// Each character is taken to own four consecutive vertices.
					int startI = character * 4 + 0;
					int topRightI = character * 4 + 1;
					int topLeftI = character * 4 + 2;
					int endI = character * 4 + 3;
					
					// Stops once the vertex list is shorter than the characters counted so far.
					if (endI > verts.Count - 1)
						return;
					
					UIVertex cur_vertex = verts[startI];
					UIVertex topRiVertex = verts[topRightI];
					UIVertex topLeVertex = verts[topLeftI];
					UIVertex endVertex = verts[endI];
					
					vert = Vector3.right * (multipliedSpacing * j - xOffset);
					
					cur_vertex.position += vert;
					topRiVertex.position += vert;
					topLeVertex.position += vert;
					endVertex.position += vert;
					
					verts[startI] = cur_vertex;
					verts[topRightI] = topRiVertex;
					verts[topLeftI] = topLeVertex;
					verts[endI] = endVertex;
					
					character++;
				}
				
				// Skips the quad of the '\n' that Split removed from between lines.
				character++;
			}
		}
	}
}
