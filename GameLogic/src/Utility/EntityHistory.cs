/*
 * Keeps a bounded, per-tick history of one entity's state by copying it into reused Entry slots of
 * a CircularBuffer, with at most one entry per sim tick.
 */
namespace GameLogic.Utility
{
    public class EntityHistory : CircularBuffer<EntityHistory.Entry>
    {
        public class Entry
        {
            public Entity entity;
            public uint simTick;
            public Entry()
            {
                entity = new Entity();
            }
        }

        public uint entityID;

        public EntityHistory( int maxHistoryLength, uint entityID ) : base( maxHistoryLength )
        {
            this.entityID = entityID;
        }

        /// <summary>
        /// Scans the first count slots, which are exactly the live ones because the buffer fills
        /// from slot 0; returns null when the tick is absent.
        /// </summary>
        public Entry GetEntryFromSimTick(uint simtick)
        {
            for ( int i = 0; i < count; i++ )
            {
                Entry entry = circularBuffer[i];
                if ( entry.simTick == simtick )
                    return entry;
            }

            return null;
        }

        public Entry AddHistory( Entity entity, uint simTick )
        {
            // An entry already stored for the same tick is overwritten instead of a duplicate
            // being added.
            Entry entry = GetEntryFromSimTick( simTick );
            if ( entry == null )
            {
                entry = Add();
            }

            if ( entity != null )
            {
                Game.staticPlatform.Assert( entityID == entity.id, "Adding history for mistmatching entityIDs" );          
                entity.CopyTo( entry.entity );
            }
            else
            {
                // A null entity records that the entity did not exist at that tick.
                entry.entity.inUse = false;
            }

            entry.simTick = simTick;
            return entry;
        }
    }
}
