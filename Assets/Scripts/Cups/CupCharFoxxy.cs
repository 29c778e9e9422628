/*
 * Foxxy's reactions play one-shot animations on the character sprite, and each one returns to the
 * Idle animation when it ends. _animNum records which animation is running, so the same one is not
 * restarted. Each branch first swaps in the MatAnims material that holds its frames. Fear and
 * Enjoy ignore their argument and choose at random. Shock falls back to Fear, and Win chooses by
 * its argument.
 */
using System;
using UnityEngine;

public class CupCharFoxxy : CupChar
{
    /// <summary>
    /// Idle starts only when its material exists and it is not already running (_animNum 0). It is
    /// also the OnEnded target of every other animation here.
    /// </summary>
    public override void Idle()
    {
        if(MatAnims[0] != null && _animNum != 0)
        {
            _animNum = 0;
            _sprHippo.MatInstantiate(MatAnims[0], 0);
            _sprHippo.Anims.Clear();
            _sprHippo.AnimAdd(0, Sprite.AnimModes.Cicle, Fps, 0, 0, 32);
        }
    }
    public override void Fear(byte m) // 0 - Fear Back, 1 - Fear Right, 2 - Fear Left, 3 - Die
    {
        // The m argument is not read. Range(0, 4) picks 0 to 3, mapped to fear back, right, left
        // or die, with the die frames in MatAnims[2].
        int ran = UnityEngine.Random.Range(0, 4);
        switch(ran)
        {
            case 0: // FearBack
                if(MatAnims[1] != null && _animNum != 4)
                {
                    _animNum = 4;
                    _sprHippo.MatInstantiate(MatAnims[1], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 2, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 1: // FearRight
                if(MatAnims[1] != null && _animNum != 5)
                {
                    _animNum = 5;
                    _sprHippo.MatInstantiate(MatAnims[1], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 4, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 2: // FearLeft
                if(MatAnims[1] != null && _animNum != 6)
                {
                    _animNum = 6;
                    _sprHippo.MatInstantiate(MatAnims[1], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 6, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 3: // Die
                if(MatAnims[2] != null && _animNum != 7)
                {
                    _animNum = 7;
                    _sprHippo.MatInstantiate(MatAnims[2], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 0, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
        }
        // The sound for the drawn number plays even when the animation was skipped, whether
        // because it was already running or because its material was missing.
        if(AudioClipFear[ran] != null)  { _audio.PlayOneShot(AudioClipFear[ran]); }
    }
    public override void Enjoy(byte m)
    {
        // As in Fear, m is ignored and there are four random outcomes. The fourth uses the same
        // MatAnims[2] material as Die.
        int ran = UnityEngine.Random.Range(0, 4);
        switch(ran)
        {
            case 0: // SmileHeart
                if(MatAnims[0] != null && _animNum != 1)
                {
                    _animNum = 1;
                    _sprHippo.MatInstantiate(MatAnims[0], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 4, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 1: // Pleased
                if(MatAnims[0] != null && _animNum != 2)
                {
                    _animNum = 2;
                    _sprHippo.MatInstantiate(MatAnims[0], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 6, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 2: // Laugh
                if(MatAnims[1] != null && _animNum != 3)
                {
                    _animNum = 3;
                    _sprHippo.MatInstantiate(MatAnims[1], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 0, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
            case 3: // Boom!
                if(MatAnims[2] != null && _animNum != 8)
                {
                    _animNum = 8;
                    _sprHippo.MatInstantiate(MatAnims[2], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 2, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                }
                break;
        }
        // Enjoy sounds are indexed by the same random number, so AudioClipEnjoy needs four
        // entries.
        if(AudioClipEnjoy[ran] != null)  { _audio.PlayOneShot(AudioClipEnjoy[ran]); }
    }
    /// <summary>
    /// Shock has no animation of its own. When forced, or on a 10% chance otherwise, it plays a
    /// random Fear. m is passed along, but Fear ignores it.
    /// </summary>
    public override void Shock(byte m = 0, bool force = false) // 0 - Shock
    {
        if(force || UnityEngine.Random.value < 0.1f)
        { 
            Fear(m);
        }
    }
    /// <summary>
    /// Only 2 and 3 have their own branches; 0, 1 and any other value play the default animation
    /// from MatAnims[2]. Analysis and Final share MatAnims[3] but pass different arguments. Each
    /// branch plays its sound only when its animation actually starts.
    /// </summary>
    public override void Win(byte m = 0)
    {
        switch(m) // 0 - Idle, 1 - Interest, 2 - Analysis
        {
            default : // IntIdle
                if(MatAnims[2] != null && _animNum != 9)
                {
                    _animNum = 9;
                    _sprHippo.MatInstantiate(MatAnims[2], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2.0f, 4, 0, 32).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[0] != null)  { _audio.PlayOneShot(AudioClipWin[0]); }
                }
                break;
            case 2 : // Analysis
                if(MatAnims[3] != null && _animNum != 10)
                {
                    _animNum = 10;
                    _sprHippo.MatInstantiate(MatAnims[3], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2.0f, 0, 0, 32).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[1] != null)  { _audio.PlayOneShot(AudioClipWin[1]); }
                }
                break;
            case 3 : // Final
                if(MatAnims[3] != null && _animNum != 11)
                {
                    _animNum = 11;
                    _sprHippo.MatInstantiate(MatAnims[3], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2.0f, 4, 0, 32).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[2] != null)  { _audio.PlayOneShot(AudioClipWin[2]); }
                }
                break;
        }
    }
}
