/*
 * Draws a shot trace as a UI mesh: a polyline through the stored samples, each segment a quad
 * lineWidth wide and each bend filled with a fan of triangles along a quadratic curve. Adding,
 * clearing or resizing marks vertices dirty so the canvas rebuilds through ModifyMesh, which
 * clears the helper and walks consecutive sample pairs. Sample colors are multiplied by the
 * graphic's color, and each sample's timeRatio becomes the vertical texture coordinate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    public class ShotTraceUI : MaskableGraphic, IMeshModifier
    {
        //------------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------------
        
        public Bounds MeshBounds => meshBounds;

        
        //------------------------------------------------------------------------------
        // Fields
        //------------------------------------------------------------------------------
        
        [SerializeField]
        private float lineWidth = 10f;
        

        /// <summary>
        /// Ordered samples; a segment is drawn between each consecutive pair, so fewer than two
        /// samples produce no geometry.
        /// </summary>
        private List<ShotTraceSample> shotTraceSamples = new List<ShotTraceSample>();
        private Bounds meshBounds;
        
        /// <summary>
        /// Joints split their curve into one step per full 40 degrees of bend; fillRatio scales the
        /// control point's distance from the sample point relative to lineWidth.
        /// </summary>
        private float fillDivideAngle = 40f;
        private float fillRatio = 1f;
        
        
        //------------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------------
        
        public void ModifyMesh(VertexHelper vh)
        {
            EditMesh(vh);
        }

        public void ModifyMesh(Mesh mesh)
        {
            using (var helper = new VertexHelper(mesh))
            {
                EditMesh(helper);
                helper.FillMesh(mesh);
            }

            // Only this overload refreshes MeshBounds; the VertexHelper overload leaves the cached
            // bounds unchanged.
            meshBounds = mesh.bounds;
        }

        /// <summary>
        /// Override of Mask Component Method
        /// </summary>
        public override void Cull(Rect clipRect, bool validRect)
        {
        }
        
        private void EditMesh(VertexHelper vh)
        {
            // Clearing discards the graphic's default vertices so only the trace is drawn.
            vh.Clear();

            UIVertex[] prvVertex = null;
            // Each pass hands the previous segment's end edge to the next, so every interior
            // sample gets a joint; with an empty list the bound is -1 and nothing runs.
            for (var i = 0; i < shotTraceSamples.Count - 1; i++)
            {
                prvVertex = DrawLineSegment(i, vh, prvVertex);
            }
        }

        private UIVertex[] DrawLineSegment(
            int index, VertexHelper vh, UIVertex[] prvLineVert = null)
        {
            UIVertex[] curLineVert = null;

            var p0 = shotTraceSamples[index].point; // Current sample point
            var p1 = shotTraceSamples[index + 1].point; // Next sample point
            var t0 = shotTraceSamples[index].timeRatio; // Current sample time ration
            var t1 = shotTraceSamples[index + 1].timeRatio; // Next sample time ratio
            var c0 = color * shotTraceSamples[index].color; // Current sample color
            var c1 = color * shotTraceSamples[index + 1].color; // Next sample color

            // Make line connecting the current and next sample
            var tmpLineVert = MakeQuad(vh, curLineVert, p0, p1, t0, t1, c0, c1);

            // Fill the spaces between the lines
            if (prvLineVert != null)
            {
                // The new quad's start edge is centred on p0, so the joint's centre is the sample
                // shared by both segments.
                FillJoint(vh, prvLineVert, tmpLineVert[0], tmpLineVert[1], c0, t0);
                prvLineVert = null;
            }

            if (curLineVert == null)
            {
                curLineVert = new UIVertex[2];
            }

            // The end edge is returned +normal side first, then -normal side, the same order as
            // the start edge, which FillJoint relies on when pairing prvLineVert[0] with vp0 and
            // prvLineVert[1] with vp1.
            curLineVert[0] = tmpLineVert[3];
            curLineVert[1] = tmpLineVert[2];

            return curLineVert;
        }

        /// <summary>
        /// Method to fill spaces between lines
        /// </summary>
        private void FillJoint(
            VertexHelper vh, UIVertex[] prvLineVert, UIVertex vp0, UIVertex vp1,
            Color color1, float uvY1, float width = -1)
        {
            // v3: Vector from vp0 to vp1
            var v3 = vp1.position - vp0.position;
            // v1: Vector across the end of the previous line
            var v1 = (prvLineVert[1].position - prvLineVert[0].position);
            // normal points along the previous segment's direction; its dot with v3 tells which
            // way the trace turns and picks the outer corners of the bend, e.g. heading +x then
            // turning to +y selects the +normal corners.
            var normal = Vector3.Cross(v1, new Vector3(0, 0, 1));

            // Determine if last line goes down
            Vector3 vpOut, vpIn;
            var vp = (vp0.position + vp1.position) / 2f;

            if (Vector3.Dot(normal, v3) > 0f)
            {
                vpOut = vp1.position;
                vpIn = prvLineVert[1].position;
            }
            else
            {
                vpOut = vp0.position;
                vpIn = prvLineVert[0].position;
            }

            var radius = lineWidth * fillRatio; // Width of circle
            // cp lies on the bisector of the two outer corners; with lineWidth 10 and a 90 degree
            // bend, corners at (5,0) and (0,5) give cp about (7.07,7.07) and a curve midpoint
            // about (4.79,4.79) from the centre.
            var cp = (vpOut + vpIn - vp * 2f).normalized * radius + vp; // control point of the joint curve
            var angle = Vector3.Angle(vpOut - vp, vpIn - vp); // angle between the other two points

            // previous vert count
            var prevVertCount = vh.currentVertCount;

            // Dividing angle for fill joint.
            var divide = (int) (angle / fillDivideAngle);
            // Bends under 40 degrees give 0, raised to 1 so one triangle still joins the corners;
            // 90 degrees gives (int)2.25 = 2 steps.
            if (divide == 0)
            {
                divide = 1;
            }

            // This is a Bezier parameter step, not an angle; the last point at t = 1 lands exactly
            // on vpIn.
            var eachAngle = 1f / divide;

            // Fill joint
            vh.AddVert(vp, color1, new Vector2(0.5f, uvY1));
            vh.AddVert(vpOut, color1, new Vector2(0.0f, uvY1));
            for (var i = 0; i < divide; i++)
            {
                vh.AddVert(
                    CalculateBezier(vpOut, vpIn, cp, eachAngle * (i + 1)),
                    color1, new Vector2(0.0f, uvY1));
                // Fan triangles share the centre at prevVertCount; prevVertCount+1 is vpOut, and
                // each new curve point closes a wedge with the one before it.
                vh.AddTriangle(prevVertCount + 2 + i, prevVertCount, prevVertCount + 1 + i);
            }
        }


        private UIVertex[] MakeQuad(
            VertexHelper vh, UIVertex[] prvVert, Vector3 point1, Vector3 point2,
            float uvY1, float uvY2, Color color1, Color color2)
        {
            var v = point2 - point1;
            // The direction rotated a quarter turn in the XY plane; a zero-length segment gives a
            // zero normal and a collapsed quad.
            var normal = Vector3.Cross(v, new Vector3(0, 0, 1));
            normal.Normalize();

            var verts = new UIVertex[4];
            if (prvVert != null)
            {
                verts[0] = prvVert[0];
                verts[1] = prvVert[1];
            }
            else
            {
                // Vertices 0 and 3 sit on the +normal side and 1 and 2 on the -normal side, so u
                // runs 0 to 1 across the line and v follows timeRatio along it.
                verts[0].position = point1 + normal * lineWidth * 0.5f;
                verts[1].position = point1 - normal * lineWidth * 0.5f;
            }

            verts[2].position = point2 - normal * lineWidth * 0.5f;
            verts[3].position = point2 + normal * lineWidth * 0.5f;

            verts[0].uv0 = new Vector2(0, uvY1);
            verts[1].uv0 = new Vector2(1, uvY1);
            verts[2].uv0 = new Vector2(1, uvY2);
            verts[3].uv0 = new Vector2(0, uvY2);

            verts[0].color = color1;
            verts[1].color = color1;
            verts[2].color = color2;
            verts[3].color = color2;

            vh.AddUIVertexQuad(verts);
            return verts;
        }
        
        private static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 cp0, float t)
        {
            var oneMinusT = 1f - t;
            // Quadratic Bezier: t = 0 gives p0, t = 1 gives p1, t = 0.5 gives 0.25*p0 + 0.5*cp0 +
            // 0.25*p1.
            return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * cp0 + t * t * p1;
        }

        public void AddPoint(ShotTraceSample data)
        {
            shotTraceSamples.Add(data);
            // Marking vertices dirty defers the rebuild to the next canvas update, so many points
            // added in one frame rebuild once.
            SetVerticesDirty();
        }

        public int GetPointCount()
        {
            return shotTraceSamples.Count;
        }

        public void ClearPoints()
        {
            shotTraceSamples.Clear();
            SetVerticesDirty();
        }

        public void SetWidth(float width)
        {
            // MakeQuad and FillJoint read lineWidth during the rebuild, so every segment and joint
            // is redrawn at the new width.
            lineWidth = width;
            SetVerticesDirty();
        }

        [System.Serializable]
        public struct ShotTraceSample
        {
            /// <summary>
            /// Stored as Vector2, so each constructor drops the z of the Vector3 it receives.
            /// </summary>
            public Vector2 point;
            public Color color;
            public float timeRatio;

            /// <summary>
            /// Shorter constructors default to white and timeRatio 0.
            /// </summary>
            public ShotTraceSample(Vector3 p)
            {
                point = p;
                color = Color.white;
                timeRatio = 0f;
            }

            public ShotTraceSample(Vector3 p, Color c)
            {
                point = p;
                color = c;
                timeRatio = 0f;
            }

            public ShotTraceSample(Vector3 p, Color c, float t)
            {
                point = p;
                color = c;
                timeRatio = t;
            }
        }
    }
}
