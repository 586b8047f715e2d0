/*
 * Animates one ring. RingUp lifts it straight to a point, while RingMove sends it to a point above
 * the target rod and then down into its slot. Update steps it toward the current target at Speed
 * units per second until the move ends.
 */
using UnityEngine;

public class Tor : MonoBehaviour
{
    private int modeMove;         // 0 - no ,  1 - transl up , 2 - move
    private Vector3 target;
    private Vector3 target_down;

    public int TorID { get; set; }
    public float Speed { get; set; }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(modeMove > 0)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, Speed*Time.deltaTime);
            // MoveTowards lands exactly on the target once it is within one step, so this equality
            // check is reached.
            if(transform.position == target)
            {
                if(modeMove == 1)
                {
                    modeMove = 0;
                }
                else if(modeMove == 2)
                {
                    if (target != target_down)
                    {
                        target = target_down;    // set another target
                    }
                    else modeMove = 0;
                }
            }
        }
    }

    void OnMouseUp()
    {
        print("MouseUp to Tor id=" + TorID.ToString());
    }

    public void RingUp(Vector3 tg)    // translation up
    {
        modeMove = 1;
        target = tg;
    }

    public void RingMove(Vector3 tg, Vector3 tg_down)
    {
        modeMove = 2;
        target = tg;               // first move up, second move down
        target_down = tg_down;
    }
}
