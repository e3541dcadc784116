/*
 * Describes one enemy generator and reads it from compiled content. The struct groups which enemy
 * class to spawn and how many to pool, when generation starts and ends, how and where spawning
 * happens, and a set of spawn adjustments. EnemyGenContentReader fills these fields in a fixed
 * order that must match, field for field, the order in which the data was written.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    public struct EnemyGenContent
    {
        public struct EnemyClass
        {
            public string Name;
            public int PoolCount;
        }

        /// <summary>
        /// Start and End share one shape: a time plus two flags, one for after evolution and one
        /// for after time over.
        /// </summary>
        public struct Start
        {
            public float Time;
            public bool AfterEvolution;
            public bool AfterTimeOver;
        }

        public struct End
        {
            public float Time;
            public bool AfterEvolution;
            public bool AfterTimeOver;
        }

        /// <summary>
        /// Points holds NumPoints positions, and the reader sizes the list from NumPoints.
        /// </summary>
        public struct Spawn
        {
            public string Type;
            public float Interval;
            public int Count;
            public int Max;
            public bool WaitUntilZero;
            public bool ClearWhenTrinoDie;
            public int NumPoints;
            public List<Vector3> Points;
        }

        /// <summary>
        /// Its fields pair with Spawn's Interval, Count and Max.
        /// </summary>
        public struct Update
        {
            public float Interval;
            public float SpawnIntervalPlus;
            public int SpawnCountPlus;
            public int SpawnMaxPlus;
        }

        public EnemyClass		ENEMY_CLASS;
        public Start			START;
        public End				END;
		public Spawn			SPAWN;
        public Update           UPDATE;
    }
    
    public class EnemyGenContentReader : ContentTypeReader<EnemyGenContent>
	{
	    /// <summary>
	    /// existingInstance is a struct passed by value, so the filled copy has to be returned;
	    /// changes to the parameter alone reach no caller.
	    /// </summary>
	    protected override EnemyGenContent Read(ContentReader input, EnemyGenContent existingInstance)
	    {
	        // enemy class
	        existingInstance.ENEMY_CLASS.Name = input.ReadString();
	        existingInstance.ENEMY_CLASS.PoolCount = input.ReadInt32();
	        
	        // start
	        existingInstance.START.Time = input.ReadSingle();
	        existingInstance.START.AfterEvolution = input.ReadBoolean();
	        existingInstance.START.AfterTimeOver = input.ReadBoolean();

	        // end
	        existingInstance.END.Time = input.ReadSingle();
	        existingInstance.END.AfterEvolution = input.ReadBoolean();
	        existingInstance.END.AfterTimeOver = input.ReadBoolean();

	        // spawn
	        existingInstance.SPAWN.Type = input.ReadString();
	        existingInstance.SPAWN.Interval = input.ReadSingle();
	        existingInstance.SPAWN.Count = input.ReadInt32();
	        existingInstance.SPAWN.Max = input.ReadInt32();
	        existingInstance.SPAWN.WaitUntilZero = input.ReadBoolean();
	        existingInstance.SPAWN.ClearWhenTrinoDie = input.ReadBoolean();
            // NumPoints is read first because it gives both the list capacity and the number of
            // Vector3 values that follow; a negative value makes the List constructor throw.
            existingInstance.SPAWN.NumPoints = input.ReadInt32();
            existingInstance.SPAWN.Points = new List<Vector3>(existingInstance.SPAWN.NumPoints);
	        for (int i = 0; i != existingInstance.SPAWN.NumPoints; ++i)
	        {
	            existingInstance.SPAWN.Points.Add( input.ReadVector3() );
	        }
	        
	        // update
	        existingInstance.UPDATE.Interval = input.ReadSingle();
	        existingInstance.UPDATE.SpawnIntervalPlus = input.ReadSingle();
            existingInstance.UPDATE.SpawnCountPlus = input.ReadInt32();
            existingInstance.UPDATE.SpawnMaxPlus = input.ReadInt32();

	        return existingInstance;
	    }
	}
}
