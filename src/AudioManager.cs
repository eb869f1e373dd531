/*
 * Audio manager that only hands its logger to the base constructor.
 */
using UnityEngine;

class AudioManager : IGameManager
{
    public AudioManager(ILogger logger): base(logger)
    {
    }
}
