/*
 * Draws a shooting target as nested rings from a Target's measurements. Initizalize first hides
 * everything through Clear and converts the target's sizes to inches. It then sizes, colours and
 * shows the outer white area, the black area, the X ring, the highest ring and each scoring ring
 * below it, and returns the outer diameter. Ring spacing either follows one fixed gap or reads a
 * diameter for each ring from the target.
 */
using Assets.Source.GameObjects;
using System.Collections.Generic;
using UnityEngine;

namespace DORDANOR.FN.UI
{
	public class RingTargetUI : MonoBehaviour
	{
		/// <summary>
		/// Indexed by ring value minus one, so rings[8] is ring 9. The list must hold at least
		/// HighestRing - 1 entries.
		/// </summary>
		[SerializeField] private List<RingTargetRingUI> rings = new List<RingTargetRingUI> ();

		[Header("STYLING"), SerializeField] private float ringWidth = 3f;
		[SerializeField] private Color whiteAreaFillColor = Color.white;
		[SerializeField] private Color whiteAreaRingColor = Color.white;
		[SerializeField] private Color blackAreaColor = Color.white;
		[SerializeField] private Color blackAreaRingColor = Color.white;
		[SerializeField] private Color xRingColor = Color.white;

		[SerializeField, Header("RINGS")] private RingTargetRingUI outterWhiteRing = null;
		[SerializeField] private RingTargetRingUI innerBlackRing = null;

		[SerializeField] private RingTargetRingUI xRing = null;
		public RingTargetRingUI XRing
		{
			get { return xRing; }
		}

		[SerializeField] private RingTargetRingUI highestRing = null;
		public RingTargetRingUI HighestRing
		{
			get { return highestRing; }
		}

		public List<RingTargetRingUI> Rings
		{
			get { return rings; }
		}

		public float Initizalize (Target target)
		{
			Clear ();

			if (target == null)
				return 0;

			bool fixedRingGaps = false;
			if (target.RingsGapsUnit == "Fixed")
				fixedRingGaps = true;

			// Any unit other than the inch spellings is treated as millimetres and divided by
			// 25.4, so all sizes below come out in inches.
			float unit = 1;
			if (target.RingGapUnitType.ToLower () != "inch" && target.RingGapUnitType.ToLower () != "in" && target.RingGapUnitType.ToLower () != "inches")
				unit = 25.4f;

			float diameter;
			float[] diameters = new float[] { target.DiameterVariableHminus1, target.DiameterVariableHminus2, target.DiameterVariableHminus3, target.DiameterVariableHminus4, target.DiameterVariableHminus5, target.DiameterVariableHminus6, target.DiameterVariableHminus7, target.DiameterVariableHminus8, target.DiameterVariableHminus9 };
			// With fixed gaps the outer diameter adds two gaps for each ring below the highest.
			// For example, highest diameter 10, gap 5 and rings 1 to 10 give 10 + 5 × 2 × 9 = 100.
			if (fixedRingGaps)
				diameter = target.DiameterHighestRing + target.HitRingGap * 2 * (target.HighestRing - target.MinimumRing);
			else
				diameter = Mathf.Max (diameters);

			if (outterWhiteRing != null)
			{
				outterWhiteRing.SetDiameter (diameter / unit);
				outterWhiteRing.SetColor (whiteAreaFillColor);
				outterWhiteRing.gameObject.SetActive (true);
			}

			float blackAreaDiameter = target.DiameterBlackArea / unit;
			float innerWhiteAreaDiameter = target.DiameterInnerWhite / unit;
			if (innerBlackRing != null)
			{
				innerBlackRing.SetDiameter (blackAreaDiameter);
				innerBlackRing.SetColor (blackAreaColor);
				// The black band's share of its diameter: black 8 and inner white 2 give 0.75,
				// which leaves a white centre a quarter of the diameter across.
				float width = 1 - (innerWhiteAreaDiameter / blackAreaDiameter);
				innerBlackRing.SetWidth (width);
				innerBlackRing.gameObject.SetActive (true);
			}

			if (xRing != null)
			{
				xRing.SetDiameter (target.DiameterX / unit);
				// Dividing by the diameter keeps the stroke about ringWidth wide at any ring size:
				// 3 over 60 gives 0.05.
				xRing.SetWidth (ringWidth / (target.DiameterX / unit));
				xRing.SetColor (xRingColor);
				xRing.gameObject.SetActive (true);
			}

			if (highestRing != null)
			{
				float diameterHighestRing = target.DiameterHighestRing / unit;
				highestRing.SetDiameter (diameterHighestRing);
				highestRing.SetWidth (ringWidth / diameterHighestRing);
				// A ring that lies within the black band, edges included, takes the black-area
				// ring colour so it stays visible against the black.
				if (innerBlackRing != null && diameterHighestRing <= blackAreaDiameter && diameterHighestRing >= innerWhiteAreaDiameter)
					highestRing.SetColor (blackAreaRingColor);
				else
					highestRing.SetColor (whiteAreaRingColor);
				highestRing.gameObject.SetActive (true);
			}

			float ringGap = target.HitRingGap * 2;
			// Covers ring values MinimumRing to HighestRing - 1. With variable gaps, ring H - 1
			// reads DiameterVariableHminus1, so HighestRing - MinimumRing must be at most 9 to
			// stay within the nine diameters.
			for (int i = target.MinimumRing - 1; i < target.HighestRing - 1; i++)
			{
				RingTargetRingUI ring = rings [i];
				if (ring == null)
					continue;

				float ringDiameter = 0;
				if (fixedRingGaps)
					ringDiameter = target.DiameterHighestRing + (target.HighestRing - 1 - i) * ringGap;
				else
					ringDiameter = diameters [target.HighestRing - 2 - i];
				ringDiameter /= unit;

				ring.SetDiameter (ringDiameter);
				ring.SetWidth (ringWidth / ringDiameter);
				if (innerBlackRing != null && ringDiameter <= blackAreaDiameter && ringDiameter >= innerWhiteAreaDiameter)
					ring.SetColor (blackAreaRingColor);
				else
					ring.SetColor (whiteAreaRingColor);
				ring.gameObject.SetActive (true);
			}

			// Outer diameter in inches, or 0 when there is no target.
			return diameter / unit;
		}

		public void Clear ()
		{
			if (outterWhiteRing != null)
				outterWhiteRing.gameObject.SetActive (false);
			if (innerBlackRing != null)
				innerBlackRing.gameObject.SetActive (false);

			if (xRing != null)
				xRing.gameObject.SetActive (false);

			if (highestRing != null)
				highestRing.gameObject.SetActive (false);

			for (int i = 0; i < rings.Count; i++)
				if (rings [i] != null)
					rings [i].gameObject.SetActive (false);
		}
	}
}
