/*
 * Declares a variant of Enemy_14 that adds no members or behaviour of its own.
 */
using ExEngine;

namespace GarteRio
{
    class Enemy_14_17 : Enemy_14
    {
        public Enemy_14_17()
        {
        }
    }
}
