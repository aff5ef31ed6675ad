using System;
using UnityEngine;

namespace Assets.Source.GameObjects
{
    [Serializable]
    public class Target
    {
        public TargetTypes Type = TargetTypes.RING_TARGET;

        public string TargetType;
        public string UUID;

        public int mControlByte1;
        public int mControlByte2;

        public string TargetName;
        public string Id;
        public string Description;
        public string NominalShootingDistanceUnit;
        public string CaliberUnit;
        public string RingsGapsUnit;

        public string RingGapUnitType;
        // UnitType should be called RingGapUnit
        public int NominalDistance;
        // Should be called the NominalShootingDisatnce
        public float Caliber;
        // this is the caliber that the user used
        public int HighestRing;
        // the highest rings value
        public int MinimumRing;
        //the minimum USERIJG scorable point, not actual lowest point on the target. 

        public float HIBMinScore;
        // this is a scoring technique
        public int TargetWidth;
        //The target width, for rectangle silhouettes
        public int TargetHeight;
        //The targets height for rectangle silhouettes
        public int PrismPlaceX;
        // this is the X value of the prism or the reciver
        public int PrismPlaceY;
        // this is the y value of the prism for the reciver
        public int NumberOfPrisms;
        // this is the amount of prism on the target
        public float DiameterInnerWhite;
        //this is a scoring technique for inner white
        public float DiameterBlackArea;
        //this is a scoring technique diamter for the black area
        public float HitRingGap;
        // this is the size difference of the rings in the target !! this is only for the static rings, so all the floats below 
        public float DiameterX;
        //the diameter of the x ring
        public float DiameterHighestRing;
        //the diameter of the hightest ring
        public float DiameterVariableHminus1;
        // the diameter of the ring highest ring -1
        public float DiameterVariableHminus2;
        // the diameter of the ring highest ring -2
        public float DiameterVariableHminus3;
        // the diameter of the ring highest ring -3
        public float DiameterVariableHminus4;
        // the diameter of the ring highest ring -4
        public float DiameterVariableHminus5;
        // the diameter of the ring highest ring -5
        public float DiameterVariableHminus6;
        // the diameter of the ring highest ring -6
        public float DiameterVariableHminus7;
        // the diameter of the ring highest ring -7
        public float DiameterVariableHminus8;
        // the diameter of the ring highest ring -8
        public float DiameterVariableHminus9;
        // the diameter of the ring highest ring -9
        public float DiameterVariableHminus10;
        // the diameter of the ring highest ring -10
        public float DiameterVariableHminus11;
        // the diameter of the ring highest ring -11
        public int[,] SilhouetteTarget;
        //the silhouette target in the shape 64,124, 0 == back, 1 == white

        public bool VariableRingGaps;
        // does this target variable ring gaps
        public bool MarksmanshipMode;
        //if it is used for marksmanshiping
        public bool FieldMode;
        // if its used for fielding
        public bool ConnectedMode;
        //if it is connected to the device
        public bool StandAloneMode;
        //if it is in stand alone mode

        public int RingTargetNumber = 255;
        public int SilhouetteTargetNumber = 255;

        public enum TargetTypes
        {
            RING_TARGET,
            SILHOUETTE_TARGET
        }

        /// <summary>
        /// Divides the point by 25.4 when ring gaps are in inches, turning millimetres into inches;
        /// any other unit leaves the point as given.
        /// </summary>
        public float CalculateScore(Vector2 point, bool overrideMinScore = false)
        {
            float multi = 25.4f;
            if (RingGapUnitType != "inch" && RingGapUnitType != "Inches")
                multi = 1;

            point = point / multi;
            if (Type == TargetTypes.RING_TARGET)
            {
                return this.CalculateRingScore(point, overrideMinScore);
            }
            else if (Type == TargetTypes.SILHOUETTE_TARGET)
            {
                return this.CalculateSilhouetteScore(point);
            };

            return 0;
        }

        /// <summary>
        /// Gives the ring number plus a fraction for how far inside the ring the bullet edge
        /// reaches, so a centre hit on a 10-high target scores 10.99.
        /// </summary>
        public float CalculateRingScore(Vector2 point, bool overrideMinScore = false)
        {
            float score = 0;

            float ringDiameter = DiameterHighestRing / 2 + 0;
            float magnitude = point.magnitude;  // we are only taking the actual distance

            float bullet = Caliber / 2;
            // The bullet radius is converted to inches when the caliber is in millimetres and the ring gaps are in inches.
            if ((CaliberUnit == "mm" || CaliberUnit == "Millimeters") && (RingGapUnitType == "inch" || RingGapUnitType == "Inches"))
                bullet = bullet / 25.4f;

            if (magnitude <= ringDiameter + bullet)
            {
                score = HighestRing;
                // Inside the highest ring the fraction runs from 0.99 at the centre down to 0 at
                // the edge plus the bullet radius.
                score += (0.99f - 0.99f * magnitude / (ringDiameter + bullet));
                return score;
            }

            //we need to have a check to see if it is varyrings or fixed
            bool isFixed = false;
            if (RingsGapsUnit == "Fixed")
            {
                isFixed = true;
            }

            float diameter = DiameterHighestRing;

            if (isFixed)
            {
                int minRing = MinimumRing;
                if (overrideMinScore)
                    minRing = 1;
                // Fixed gaps: each lower ring adds HitRingGap to the radius. Example:
                // DiameterHighestRing 1.0 and gap 0.5 put ring H-1 at radius 1.0.
                for (int i = HighestRing - 1; i >= minRing; i--) //we do not count the last ring as a miss
                {
                    diameter += HitRingGap * 2;
                    ringDiameter = diameter / 2;
                    if (magnitude <= ringDiameter + bullet)
                    {
                        score = i;
                        float previousRingDiameter = (diameter - (HitRingGap * 2)) / 2;
                        if (i == HighestRing - 1)
                            previousRingDiameter = (DiameterHighestRing) / 2;
                        float inner = ringDiameter - previousRingDiameter;
                        float outer = (ringDiameter + bullet) - magnitude;
                        score += outer / inner;
                        return score;
                    }
                }
                // When no ring down to the minimum is reached, the result is a ratio below 1 that
                // falls as the distance grows.
                score += (DiameterHighestRing / 2 + bullet) / magnitude;
            }
            else
            {
                // all the ring sizes
                float[] ringSize = new float[] {
                    DiameterVariableHminus1,
                    DiameterVariableHminus2,
                    DiameterVariableHminus3,
                    DiameterVariableHminus4,
                    DiameterVariableHminus5,
                    DiameterVariableHminus6,
                    DiameterVariableHminus7,
                    DiameterVariableHminus8,
                    DiameterVariableHminus9};
                for (int i = 0; i < ringSize.Length; i++)
                {
                    diameter = ringSize[i];
                    ringDiameter = diameter / 2;
                    if (magnitude <= ringDiameter + bullet)
                    {
                        score = HighestRing - 1 - i;
                        float previousRingDiameter = 0;
                        if (i == 0)
                        {
                            previousRingDiameter = (DiameterHighestRing) / 2;
                        }
                        else
                        {
                            previousRingDiameter = ringSize[i - 1] / 2;
                        }
                        float inner = ringDiameter - previousRingDiameter;
                        float outer = (ringDiameter + bullet) - magnitude;
                        score += outer / inner;
                        return score;
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Calcuate ring score.
        /// </summary>
        /// <param name="target">target to use</param>
        /// <param name="ringDiameter">diameter milimeters to calculate ring score for</param>
        /// <returns></returns>
        public static float CalculateRingScore(Target target, float ringDiameter)
        {
            int highestRing = target.HighestRing;
            int minimumRing = target.MinimumRing;
            float score = highestRing + 1;

            if (ringDiameter == 0)
                return score;

            if (ringDiameter > target.DiameterHighestRing)
            {
                bool isFixed = false;
                if (target.RingsGapsUnit == "Fixed")
                {
                    isFixed = true;
                }

                float diameter = target.DiameterHighestRing;

                if (isFixed)
                {
                    for (int i = highestRing - 1; i >= minimumRing; i--) //we do not count the last ring as a miss
                    {
                        diameter += target.HitRingGap * 2;

                        if (diameter >= ringDiameter)
                        {
                            float deltaDiameter = 0;
                            if (diameter != ringDiameter)
                            {
                                // Fixed gaps: the fraction is how far the given diameter lies from
                                // the inner edge of the ring band, as a share of the band width
                                // 2*HitRingGap.
                                deltaDiameter = 1 - (((target.HitRingGap * 2) - (diameter - ringDiameter)) / (target.HitRingGap * 2));
                            }
                            score = i + deltaDiameter;
                            break;
                        }
                    }
                }
                else
                {
                    // all the ring sizes
                    float[] ringSize = new float[] {
                    target.DiameterVariableHminus1,
                    target.DiameterVariableHminus2,
                    target.DiameterVariableHminus3,
                    target.DiameterVariableHminus4,
                    target.DiameterVariableHminus5,
                    target.DiameterVariableHminus6,
                    target.DiameterVariableHminus7,
                    target.DiameterVariableHminus8,
                    target.DiameterVariableHminus9};

                    for (int i = 0; i < ringSize.Length; i++)
                    {
                        diameter = ringSize[i];

                        if (diameter >= ringDiameter)
                        {
                            float deltaDiameter = 0;
                            if (diameter != ringDiameter)
                            {
                                deltaDiameter = 1 - ((diameter - ringDiameter) / diameter);
                            }
                            score = highestRing - 1 - i + deltaDiameter;
                            break;
                        }
                    }
                }
            }
            else if (ringDiameter < target.DiameterHighestRing && ringDiameter != 0)
            {
                score = highestRing;
            }
            else if (ringDiameter == target.DiameterHighestRing)
            {
                score = highestRing;
            }

            // A diameter beyond every ring leaves the initial highestRing+1, so it scores as the
            // minimum ring.
            if (score == highestRing + 1)
            {
                score = minimumRing;
            }
            return score;
        }

        /// <summary>
        /// Maps the point onto the silhouette grid and scores 1 on a white cell, else 0.
        /// </summary>
        public float CalculateSilhouetteScore(Vector2 point)
        {
            point = this.GetSilhouettePoint(point);

            if ((point.x >= 0 && point.x <= this.SilhouetteTarget.GetLength(0)) &&
                (point.y >= 0 && point.y <= this.SilhouetteTarget.GetLength(1)))
            {
                // Builds a new texture on every call.
                Color32 pc = this.GetSilhouetteTexture().GetPixel((int)point.x, (int)point.y);
                if (pc == Color.white)
                    return 1;
            }

            return 0;
        }

        public Texture2D GetSilhouetteTexture()
        {
            if (Type == TargetTypes.SILHOUETTE_TARGET)
            {
                if (SilhouetteTarget != null)
                {
                    Color backColor = new Color(1, 1, 1, 0);

                    // The texture is 64x64, so RotateMatrix needs a square grid that fits in it.
                    Texture2D silouette = new Texture2D(64, 64, TextureFormat.Alpha8, false);

                    for (int x = 0; x < SilhouetteTarget.GetLength(0); x++)
                    {
                        for (int y = 0; y < SilhouetteTarget.GetLength(1); y++)
                        {
                            int colorValue = SilhouetteTarget[x, y];

                            //set pixel to alpha colour
                            silouette.SetPixel(x, y, (colorValue == 0) ? backColor : Color.white);
                        }
                    }

                    silouette.Apply(false, false);

                    silouette.filterMode = FilterMode.Point;
                    silouette.wrapMode = TextureWrapMode.Clamp;

                    var cols = silouette.GetPixels32();
                    // The pixels are turned a quarter turn before the texture is returned.
                    cols = RotateMatrix(cols, silouette.width);

                    silouette.SetPixels32(cols);
                    silouette.Apply();

                    return silouette;
                }

                return null;

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Moves the origin from the target centre to the corner and scales inches to grid cells.
        /// Example: width 254 mm (10 in) with 64 columns puts x = 0 at cell 32.
        /// </summary>
        private Vector2 GetSilhouettePoint(Vector2 point)
        {
            float x = (TargetWidth / 25.4f / 2) + (point.x / 25.4f);
            x = x * (SilhouetteTarget.GetLength(0) / (TargetWidth / 25.4f));

            float y = (TargetHeight / 25.4f / 2) + (point.y / 25.4f);
            y = y * (SilhouetteTarget.GetLength(1) / (TargetHeight / 25.4f));

            point.x = Mathf.FloorToInt(x);
            point.y = Mathf.FloorToInt(y);

            return point;
        }

        /// <summary>
        /// A quarter turn of an n x n array: source cell (row i, column j) moves to row n-1-j,
        /// column i.
        /// </summary>
        private Color32[] RotateMatrix(Color32[] matrix, int n)
        {
            Color32[] ret = new Color32[n * n];

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    ret[i + (n - 1 - j) * n] = matrix[j + i * n];
                }
            }

            return ret;
        }

    }
}
