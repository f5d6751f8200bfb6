/*
 * Abstract, empty ScriptableObject base for soul configs, marked with the project's Config
 * attribute.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Souls
{
    [Config("Configs/Soul", true, false)]
    public abstract class Soul :  ScriptableObject
    {
        
    }
}
