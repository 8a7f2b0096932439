/*
 * Divides the world's screen bounds into a configured grid of FieldCells and sums distance-based
 * forces into copies of it. Callers take a deep copy with GetMapCopy, then add repulsion or
 * attraction around positions through AddForce, which changes only the array it is given;
 * AddSolidForce instead writes to the instance grid. All forces fall off with distance through the
 * power law in CalculateForce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.Math;

namespace GameLogic.AI.PotentialFields
{
    using Math = System.Math;

    public class FieldMap
    {
        FieldCell[,] _map;
        Vector2 cellSize;
        public Vector2 dimensions;

        /// <summary>
        /// Tiles a collider with squares whose side equals its shorter dimension. A 6 by 2 collider
        /// yields three 2 by 2 squares, and a 5 by 2 collider also yields three, the last reaching
        /// past max.x to 6.
        /// </summary>
        private List<Rect> GetTinyColliders(Rect collider)
        {
            List<Rect> rects = new List<Rect>();


            float width = Math.Min(collider.dim.x, collider.dim.y);

            for (float x = collider.min.x; x < collider.max.x; x += width)
            {
                for (float y = collider.min.y; y < collider.max.y; y += width)
                {
                    rects.Add(new Rect(
                        new Vector2(x, y),
                        new Vector2(x + width, y + width)
                    ));
                }
            }
            return rects;
        }

        /// <summary>
        /// Applies a fixed falloff (c 1000, e -3) from the solid's centre to every cell. Cells
        /// above it are pulled toward it when type is 0 and pushed away otherwise, while cells at
        /// or below its height are always pushed away.
        /// </summary>
        private void AddSolidForce(int type, Rect solid)
        {
            FieldCell[,] map = _map;
            int xUpper = map.GetUpperBound(0);
            int yUpper = map.GetUpperBound(1);
            for (int x = map.GetLowerBound(0); x <= xUpper; x++)
            {
                for (int y = map.GetLowerBound(1); y <= yUpper; y++)
                {
                    FieldCell p = map[x, y];
                    Vector2 a = solid.center - p.size.center;
                    float magnitude = a.magnitude;
                    a.Normalize();

                    if (p.size.center.y > solid.center.y)
                    {
                        if (type == 0)
                            p.force += a * CalculateForce(1000f, -3f, magnitude);
                        else
                            p.force += a * -CalculateForce(1000f, -3f, magnitude);
                    }
                    else
                        p.force += a * -CalculateForce(1000f, -3f, magnitude);
                }
            }
        }

        /// <summary>
        /// For every cell, the force gains the falloff times the numeric value of dir, along the
        /// direction from the cell's centre to loc. The scalar value gains the same falloff times
        /// the enum's integer value.
        /// </summary>
        public void AddForce(FieldCell[,] map, ForceType dir, float c, float e, Vector2 loc)
        {
            int xUpper = map.GetUpperBound(0);
            int yUpper = map.GetUpperBound(1);
            for (int x = map.GetLowerBound(0); x <= xUpper; x++)
            {
                for (int y = map.GetLowerBound(1); y <= yUpper; y++)
                {
                    FieldCell p = map[x, y];
                    Vector2 a = loc - p.size.center;
                    float magnitude = a.magnitude;
                    a.Normalize();

                    p.force += ((float)dir) * a * CalculateForce(c, e, magnitude);
                    p.value += ((int)dir) * CalculateForce(c, e, magnitude);
                }
            }
        }

        public FieldMap(Game game)
        {
            _map = new FieldCell[Game.gameConfiguration.ai.algorithmParam.cellNumberX, Game.gameConfiguration.ai.algorithmParam.cellNumberY];
            dimensions = new Vector2(Game.gameConfiguration.ai.algorithmParam.cellNumberX, Game.gameConfiguration.ai.algorithmParam.cellNumberY);
            // Cell size is the screen bounds divided by the configured counts. With a 40-unit
            // width and 20 columns, cell 3 spans x from min + 6 to min + 8.
            cellSize = new Vector2(game.world.screenBounds.dim.x / _map.GetLength(0), game.world.screenBounds.dim.y / _map.GetLength(1));
            

            for (int x = 0; x < _map.GetLength(0); x++)
            {
                for (int y = 0; y < _map.GetLength(1); y++)
                {
                    Vector2 min = new Vector2(x * cellSize.x, y * cellSize.y) + game.world.screenBounds.min;
                    Vector2 max = new Vector2((x + 1) * cellSize.x, (y + 1) * cellSize.y) + game.world.screenBounds.min;
                    _map[x, y] = new FieldCell(new Vector2(x,y), new Rect(min, max));
                }
            }
        }

        /// <summary>
        /// Computes c times (100·d) to the power e, with the base clamped to at least 1, so
        /// distances under 0.01 give exactly c. With c 50000 and e -3, d 1 gives 50000 / 10^6 =
        /// 0.05.
        /// </summary>
        public float CalculateForce(float c, float e, float d)
        {
            return (float)(c * Math.Pow(Math.Max(100f * d, 1f), e));
        }

        /// <summary>
        /// Clones every cell, so forces added to the copy leave the base grid unchanged.
        /// </summary>
        public FieldCell[,] GetMapCopy()
        {
            FieldCell[,] deepCopyMap = new FieldCell[_map.GetLength(0), _map.GetLength(1)];
            for (int i = 0; i < deepCopyMap.GetLength(0); i++)
            {
                for(int j = 0; j < deepCopyMap.GetLength(1); j++)
                {
                    deepCopyMap[i, j] = (FieldCell)_map[i, j].Clone();
                }
            }
            return deepCopyMap;
        }

        public void AddRepulsion(FieldCell[,] map, List<Vector2> positions)
        {
            foreach(var p in positions)
            {
                // At d 1, repulsion gives 0.05 and attraction (c 1, e -0.9) about 0.016. At d 10
                // they give about 0.00005 and 0.002. So repulsion dominates close to a point and
                // attraction dominates far away.
                AddForce(map, ForceType.Repulsive, 50000f, -3f, p);
            }
        }

        public void AddAttraction(FieldCell[,] map, List<Vector2> positions)
        {
            foreach (var p in positions)
            {
                AddForce(map, ForceType.Attractive, 1f, -0.9f, p);
            }
        }
    }
}
