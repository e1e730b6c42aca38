/*
 * Tests whether two sprites' outlines overlap using the separating axis test, which treats each
 * polygon as convex. Outlines come from KShapeCache by PhysicsEditorName as lists of polygons.
 * CheckCollision loads each pair of polygons into the two sprites' Points, and UpdateCollisionData
 * turns them into world-space CalculatedPoints and edge vectors. Each edge normal then serves as a
 * projection axis: ProjectPolygon gives each polygon's extent along it, and IntervalDistance tells
 * whether those extents leave a gap. Points, CalculatedPoints and Edges are per-sprite state that
 * every collision check overwrites on both sprites.
 */
using System;
using System.Collections.Generic;

using Cocos2D;

using Microsoft.Xna.Framework;

namespace SuperAsqr
{
    public class CollisionSprite : CCSprite
    {
        /// <summary>
        /// Local-space outline vertices in order around the polygon; CheckCollision replaces the
        /// contents with a cached shape polygon for every pair it tests.
        /// </summary>
        private List<CCPoint> PPoints = new List<CCPoint>();
        /// <summary>
        /// Returns the live list, so callers that change it change the sprite's outline directly;
        /// UpdateCollisionData must run afterwards.
        /// </summary>
        public List<CCPoint> Points
        {
            get
            {
                return PPoints;
            }
        }

        /// <summary>
        /// Edge vectors, not positions: entry i is vertex i+1 minus vertex i of CalculatedPoints,
        /// and the last entry wraps back to vertex 0.
        /// </summary>
        private List<CCPoint> PEdges = new List<CCPoint>();
        public List<CCPoint> Edges
        {
            get
            {
                return PEdges;
            }
        }

        /// <summary>
        /// World-space vertices rebuilt from Points by UpdateCollisionData; Center and the
        /// projections read these.
        /// </summary>
        private List<CCPoint> PCalculatedPoints = new List<CCPoint>();
        public List<CCPoint> CalculatedPoints
        {
            get
            {
                return PCalculatedPoints;
            }
        }

        /// <summary>
        /// Key passed to KShapeCache.SharedShapeCache.ShapeFromKey to fetch this sprite's outline
        /// polygons.
        /// </summary>
        private string PPhysicsEditorName = string.Empty;
        public string PhysicsEditorName
        {
            get
            {
                return PPhysicsEditorName;
            }
            set
            {
                PPhysicsEditorName = value;
            }
        }

        #region constructors.
        public CollisionSprite() : base()
        {
        }

        public CollisionSprite(CCTexture2D texture, CCRect rect) : base(texture, rect)
        {
        }
        #endregion

        #region methods.
        /// <summary>
        /// Rebuilds world-space points from Points: each is rotated about the local origin by
        /// Rotation (clockwise, as the sprite is drawn), then offset by Position. Must run after
        /// any move or turn, and before Edges, Center or collision tests are read.
        /// </summary>
        public void UpdateCollisionData()
        {
            // Cleared first so the list holds only the current Points, not vertices from an
            // earlier shape.
            PCalculatedPoints.Clear();
            foreach (CCPoint point in PPoints)
            {
                // Cocos rotation is clockwise while RotatePoint turns counterclockwise, hence the
                // negation; e.g. local (1,0) with Rotation 90 becomes (0,-1), and Position (10,10)
                // then gives (10,9).
                CCPoint calculatedPoint = RotatePoint(point, CCPoint.Zero, -Rotation % 360);
                PCalculatedPoints.Add(calculatedPoint + Position);
            }

            BuildEdges();
        }

        private void BuildEdges()
        {
            PEdges.Clear();

            CCPoint p1;
            CCPoint p2;
            // A polygon of n vertices yields n edges; for points A, B, C they are B-A, C-B and
            // A-C. With one point the only edge is the zero vector.
            for (int i = 0; i < PCalculatedPoints.Count; i++)
            {
                p1 = PCalculatedPoints[i];
                if (1 + i >= PCalculatedPoints.Count)
                {
                    p2 = PCalculatedPoints[0];
                }
                else
                {
                    p2 = PCalculatedPoints[i + 1];
                }

                PEdges.Add(p2 - p1);
            }
        }

        /// <summary>
        /// Arithmetic mean of the world vertices, used to orient the separating axis. With no
        /// calculated points both sums are divided by zero and the coordinates are NaN.
        /// </summary>
        public CCPoint Center
        {
            get
            {
                float totalX = 0;
                float totalY = 0;

                for (int i = 0; i < PCalculatedPoints.Count; i++)
                {
                    totalX += PCalculatedPoints[i].X;
                    totalY += PCalculatedPoints[i].Y;
                }

                return new CCPoint(totalX / PCalculatedPoints.Count, totalY / PCalculatedPoints.Count);
            }
        }

        /// <summary>
        /// Returns true once a pair of cached polygons, one per sprite, shows overlap on every
        /// tested axis. Each pair overwrites both sprites' Points, CalculatedPoints and Edges.
        /// Visibility is checked only when disregardVisibility is false; the bounding-box test is
        /// an optional early exit.
        /// </summary>
        public bool CheckCollision(CollisionSprite target, bool testRectIntersection = false, bool disregardVisibility = true)
        {
            // Stays zero throughout, so the velocity projection below is always zero and
            // WillCollide follows the same gap test as Collided.
            CCPoint translationAxis = CCPoint.Zero;
            SpriteCollisionResult result = new SpriteCollisionResult();

            result.Collided = true;
            result.WillCollide = true;

            if (!disregardVisibility)
            {
                if (!Visible || !target.Visible)
                {
                    return false;
                }
            }

            if (testRectIntersection)
            {
                if (!this.BoundingBox.IntersectsRect(target.BoundingBox))
                {
                    return false;
                }
            }

            List<List<CCPoint>> mySprites = KShapeCache.SharedShapeCache.ShapeFromKey(this.PhysicsEditorName);
            List<List<CCPoint>> targetSprites = KShapeCache.SharedShapeCache.ShapeFromKey(target.PhysicsEditorName);

            for (int h = 0; h < mySprites.Count; h++)
            {
                for (int k = 0; k < targetSprites.Count; k++)
                {
                    // Both sprites' own Points serve as scratch space for the current pair, so
                    // their earlier contents are lost.
                    Points.Clear();
                    target.Points.Clear();

                    Points.AddRange(mySprites[h]);
                    target.Points.AddRange(targetSprites[k]);

                    // Both sprites must be recomputed because their Points just changed; the edges
                    // and projections below read the results.
                    UpdateCollisionData();
                    target.UpdateCollisionData();

                    int edgeCountA = this.PEdges.Count;
                    int edgeCountB = target.Edges.Count;
                    float minimumTranslationVector = float.PositiveInfinity;
                    CCPoint edge;
                    CCPoint axis = new CCPoint();

                    for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
                    {
                        if (edgeIndex < edgeCountA)
                        {
                            edge = this.PEdges[edgeIndex];
                        }
                        else
                        {
                            edge = target.Edges[edgeIndex - edgeCountA];
                        }

                        // Perpendicular of the edge; for edge (2,0) this is (0,2), normalized to
                        // (0,1), so the projections are true distances.
                        CCPoint edgeAxis = new CCPoint(-edge.Y, edge.X);
                        edgeAxis.Normalize();

                        float minA = 0;
                        float minB = 0;
                        float maxA = 0;
                        float maxB = 0;

                        ProjectPolygon(edgeAxis, PCalculatedPoints, ref minA, ref maxA);
                        ProjectPolygon(edgeAxis, target.CalculatedPoints, ref minB, ref maxB);

                        if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                        {
                            result.Collided = false;
                        }

                        float velocityProjection = CCPoint.DotProduct(edgeAxis, translationAxis);

                        // Stretches this polygon's interval toward the direction of movement so
                        // WillCollide reflects the swept extent.
                        if (velocityProjection < 0)
                        {
                            minA += velocityProjection;
                        }
                        else
                        {
                            maxA += velocityProjection;
                        }

                        float intervalDistance = IntervalDistance(minA, maxA, minB, maxB);

                        if (intervalDistance > 0)
                        {
                            result.WillCollide = false;
                        }

                        // Neither flag is ever set back to true, so once both are false the
                        // remaining axes are skipped.
                        if (!result.Collided && !result.WillCollide)
                        {
                            break;
                        }

                        // Overlap depth is a negative distance; taking the absolute value lets the
                        // smallest depth be kept.
                        intervalDistance = Math.Abs(intervalDistance);

                        if (intervalDistance < minimumTranslationVector)
                        {
                            minimumTranslationVector = intervalDistance;
                            axis = edgeAxis;

                            // Flips the axis to point from the target's center toward this
                            // sprite's center, so the translation pushes this sprite away.
                            if (CCPoint.DotProduct(Center - target.Center, axis) < 0)
                            {
                                axis = -axis;
                            }
                        }
                    }

                    if (result.WillCollide)
                    {
                        // Smallest overlap along its axis; e.g. depth 1.5 on axis (0,1) gives
                        // (0,1.5).
                        result.MinimumTranslationVector = axis * minimumTranslationVector;
                    }

                    if (result.Collided)
                    {
                        return true;
                    }    
                }
            }

            return false;
        }

        /// <summary>
        /// Negative means the intervals overlap by that amount, positive is the gap: A=[0,2],
        /// B=[1,3] gives 1-2=-1 (overlap 1), while B=[3,5] gives 3-2=1 (gap 1).
        /// </summary>
        private float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            if (minA < minB)
            {
                return minB - maxA;
            }

            return minA - maxB;
        }

        /// <summary>
        /// Finds the lowest and highest dot product of the points with the axis; points[0] seeds
        /// both, so the list must not be empty.
        /// </summary>
        private void ProjectPolygon(CCPoint axis, List<CCPoint> points, ref float min, ref float max)
        {
            float dotProduct = CCPoint.DotProduct(axis, points[0]);
            min = dotProduct;
            max = dotProduct;

            for (int i = 0; i < points.Count; i++)
            {
                dotProduct = CCPoint.DotProduct(points[i], axis);

                // An else-if suffices: min and max start equal and only spread apart, so a value
                // below min can never also exceed max.
                if (dotProduct < min)
                {
                    min = dotProduct;
                }
                else if (dotProduct > max)
                {
                    max = dotProduct;
                }
            }
        }

        public override void Cleanup()
        {
            if (PCalculatedPoints != null)
            {
                PCalculatedPoints.Clear();
            }

            if (PPoints != null)
            {
                PPoints.Clear();
            }

            if (PEdges != null)
            {
                PEdges.Clear();
            }

            base.Cleanup();
        }

        /// <summary>
        /// Counterclockwise rotation about centerPoint by the given degrees, computed in double and
        /// narrowed to float.
        /// </summary>
        private CCPoint RotatePoint(CCPoint pointToRotate, CCPoint centerPoint, double angleInDegrees)
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);

            return new CCPoint
            {
                X = (float)
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (float)
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }

        #endregion
    }
}
