/*
 * One grid cell of a potential field, holding its index, world rectangle, summed force vector and
 * scalar value. Construction and Clone build new Vector2 and Rect instances from coordinates, so a
 * clone's force and value are separate from the source's.
 */
using System;
using GameLogic.Math;

namespace GameLogic.AI.PotentialFields
{
    public class FieldCell : ICloneable
    {
        public Vector2 id;
        public Rect size;
        public Vector2 force;
        public double value;
        
        public FieldCell(Vector2 id, Rect size)
        {
            this.id = new Vector2(id.x, id.y);
            this.size = new Rect(size.min, size.max);
            this.force = new Vector2();
            this.value = 0;
        }

        public object Clone()
        {
            FieldCell newCell = new FieldCell(this.id, this.size);
            newCell.force = new Vector2(this.force.x, this.force.y);
            newCell.value = value;
            return newCell;
        }
    }
}
