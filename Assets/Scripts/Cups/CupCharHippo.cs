/*
 * Hippo's reactions, unlike Foxxy's, are chosen by the caller's m. Enjoy and Shock only start from
 * the Idle animation (_animNum 0), so they never cut into another reaction, while Fear always
 * interrupts whatever is playing. Each reaction ends by calling Idle through OnEnded, which sets
 * _animNum back to 0.
 */
using System;
using UnityEngine;

public class CupCharHippo : CupChar
{
    public override void Idle()
    {
        // This guard keeps the idle animation from restarting while it is already running
        // (_animNum 0) or when its material is missing.
        if(MatAnims[0] != null && _animNum != 0)
        {
            _animNum = 0;
            _sprHippo.MatInstantiate(MatAnims[0], 0);
            _sprHippo.Anims.Clear();
            _sprHippo.AnimAdd(0, Sprite.AnimModes.Cicle, Fps, 0, 0, 32);
        }
    }
    public override void Enjoy(byte m) // 0 - SmileHeart, 1 - Pleased
    {
        // m 0 or 1 chooses the animation and also indexes AudioClipEnjoy. The renderer check skips
        // the reaction while the sprite has no renderer.
        if(MatAnims[0] != null && _sprHippo.Rndr != null && _animNum == 0)
        {
            switch(m)
            {
                case 0 : // SmileHeart
                    _animNum = 1;
                    _sprHippo.MatInstantiate(MatAnims[0], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 4, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                    break;
                case 1 : // Pleased
                    _animNum = 2;
                    _sprHippo.MatInstantiate(MatAnims[0], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 6, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                    break;
            }
            if(AudioClipEnjoy[m] != null)  { _audio.PlayOneShot(AudioClipEnjoy[m]); }
        }
    }
    public override void Shock(byte m = 0, bool force = false) // 0 - Shock
    {
        // This runs only from idle. Unless forced, a 10% roll decides: Random.value 0.05 shocks,
        // while 0.3 does nothing. The sound is one of the first three shock clips.
        if(MatAnims[1] != null && _animNum == 0)
        {
            if(force || UnityEngine.Random.value < 0.1f)
            { 
                _animNum = 5;
                _sprHippo.MatInstantiate(MatAnims[1], 0);
                _sprHippo.Anims.Clear();
                _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 0.5f, 3, 0, 8).OnEnded += (Sprite.Anim a) => { Idle(); };
                _audio.PlayOneShot(AudioClipShock[UnityEngine.Random.Range(0, 3)]);
            }
        }
    }
    public override void Fear(byte m) // 0 - Fear Up, 1 - Fear Front
    {
        // There is no idle or null check, so fear always replaces the current animation. Any m
        // other than 1 plays Fear Up, and m also indexes AudioClipFear.
        switch(m)
        {
            default : // Fear Up
                _animNum = 6;
                _sprHippo.MatInstantiate(MatAnims[1], 0);
                _sprHippo.Anims.Clear();
                _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 0, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                break;
            case 1 : // Fear Front
                _animNum = 7;
                _sprHippo.MatInstantiate(MatAnims[1], 0);
                _sprHippo.Anims.Clear();
                _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 2, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                break;
        }
        _audio.PlayOneShot(AudioClipFear[m]);
    }
    public override void Win(byte m = 0)
    {
        // Only 2 and 3 have their own branches; 0, 1 and other values play the default from
        // MatAnims[0]. The animation numbers 10 to 12 keep each win animation from restarting
        // while it runs.
        switch(m) // 0 - Idle, 1 - Interest, 2 - Analysis, 3 - Final
        {
            default : // IntIdle
                if(MatAnims[0] != null && _animNum != 10)
                {
                    _animNum = 10;
                    _sprHippo.MatInstantiate(MatAnims[0], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1.0f, 6, 0, 16).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[0] != null)  { _audio.PlayOneShot(AudioClipWin[0]); }
                }
                break;
            case 2 : // Analysis
                if(MatAnims[2] != null && _animNum != 11)
                {
                    _animNum = 11;
                    _sprHippo.MatInstantiate(MatAnims[2], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2.0f, 4, 0, 32).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[1] != null)  { _audio.PlayOneShot(AudioClipWin[1]); }
                }
                break;
            case 3 : // Final
                if(MatAnims[2] != null && _animNum != 12)
                {
                    _animNum = 12;
                    _sprHippo.MatInstantiate(MatAnims[2], 0);
                    _sprHippo.Anims.Clear();
                    _sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2.0f, 0, 0, 32).OnEnded += (Sprite.Anim a) => { Idle(); };
                    if(AudioClipWin[2] != null)  { _audio.PlayOneShot(AudioClipWin[2]); }
                }
                break;
        }
    }
}
