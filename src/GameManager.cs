/*
 * Runs a ring-sorting puzzle. It spawns thirty rings in five colours and six sizes and shuffles
 * them onto six rods. The player lifts the top ring of a rod with one click and drops it on
 * another rod with a second click. posTors is the shared board: each pick or drop in Update edits
 * it, then isWin counts the move and checks for a solution. Ring motion is handed to Tor through
 * RingUp and RingMove. When every colour is stacked largest to smallest on its own rod, a panel
 * appears and input stops until the scene is reloaded.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    GameObject prefabTor;

    [SerializeField]
    Camera _camera;

    [SerializeField]
    private TextMeshProUGUI score;

    [SerializeField]
    private GameObject panel;

    [SerializeField]
    private int modeGame = 5;     // mode of game 5x5

    [SerializeField]
    private float moveSpeed = 5.0f;

    public Texture2D cursorTexture;

    public AudioClip tor_UP;
    public AudioClip tor_DOWN;
    public AudioClip game_WIN;

    [SerializeField]
    private AudioSource sound_eff_Source;

    private GameObject[] arrTors;      // array of tors
    /// <summary>
    /// Indexed [level, rod] with level 0 at the bottom; each cell holds a TorID, or -1 for an empty
    /// slot.
    /// </summary>
    private int[,] posTors;            // array of position tors

    /// <summary>
    /// The ring currently lifted and waiting for a drop; null means the next ring click picks one
    /// up.
    /// </summary>
    private GameObject curRing = null;

    /// <summary>
    /// posWin[level, colour] holds the ring ID that must sit at that level of a finished stack of
    /// that colour.
    /// </summary>
    private int[,] posWin;
    private int n_step;
    // Start is called before the first frame update
    void Start()
    {
        panel.SetActive(false);

        // Must run before anything reads posTors or arrTors, since both arrays are created there.
        GeneratePosTors();

        Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);

        print("Start");

        posWin = new int[6,5];
        for (int i = 0;i < 6;i++)     // rows
        {
            for (int j = 0;j < 5;j++)     // cols
            {
                // A finished colour j has ID 6j+5 at the bottom down to 6j at the top, i.e.
                // largest to smallest; for j = 2, level 0 wants 17 and level 5 wants 12.
                posWin[i,j] = (5 - i) + j * 6 ;
            }
        }
       n_step = 0;
       score.text = "Ходы : 0";
    }

    // Update is called once per frame
    void Update()
    {
        bool win = false;

        // Once the win panel is shown, all clicks are ignored until PressedStart reloads the
        // scene.
        if(panel.active) return;

        if (Input.GetMouseButtonDown(0))
        {
            int x;
            Vector3 myTarget;

            Ray ray = _camera.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                 if(hit.transform.gameObject.CompareTag("tor"))   // clicked on tor
                {
                    print(hit.transform.gameObject.GetComponent<Tor>().TorID); 

                    if( curRing == null)      // no active ring
                    {
                        // Rods stand at x = -3.75 + 1.5k, so this maps x back to k; for x = 0.75
                        // it gives 4.5 / 1.5 = 3.
                        x = (int)((hit.transform.gameObject.transform.position.x + 3.75) / 1.5);  // calc X-rod , all rods has fix position
                        // Scanning from level 5 down means the first occupied slot is the rod's
                        // top ring, whichever ring on that rod was clicked.
                        for (int j = 5; j >= 0; j--)           //search top ring on rod
                        {
                           int t = posTors[j, x];
                           if(t != -1)
                           {
                                // arrTors has been shuffled, so the object is found by matching
                                // TorID rather than by index.
                                foreach( GameObject _t in arrTors)
                                {
                                    if(_t.GetComponent<Tor>().TorID == t)
                                    {
                                        curRing = _t;
                                        posTors[j, x] = -1;    // no ring
                            
                                        sound_eff_Source.clip = tor_UP;
                                        sound_eff_Source.Play();
                                        break;
                                    }
                                }
                               break;                 // exit from loop
                            }    
                        }
                        if (curRing == null) return;    // no top ring: the clicked ring flies over an empty rod
                        myTarget = curRing.transform.position;
                        // 3.35 is above the highest slot (level 5 sits at 0.25 + 2.5 = 2.75), so a
                        // lifted ring clears every stack.
                        curRing.GetComponent<Tor>().RingUp(new Vector3(myTarget.x, 3.35f, myTarget.z));
                    }
                    else
                    {
                        // Clicking any ring while one is held drops onto that ring's rod; clicking
                        // the held ring itself puts it back on its own rod.
                        myTarget = hit.transform.gameObject.transform.position;
                        x = (int)((myTarget.x + 3.75) / 1.5);  // calc X-rod , all rods has fix position
                        // The lowest empty level is taken; if all six levels are full, nothing
                        // happens and the ring stays held.
                        for (int j = 0; j < 6; j++)           //search down rod
                        {
                            if (posTors[j, x] == -1)
                            {
                                // The ring travels across at lift height, then descends to 0.25 +
                                // 0.5j, the same spacing used when the board was laid out.
                                curRing.GetComponent<Tor>().RingMove(new Vector3(myTarget.x, 3.35f, myTarget.z), new Vector3(myTarget.x, 0.25f + 0.5f * j, myTarget.z));
                                posTors[j, x] = curRing.GetComponent<Tor>().TorID;     // set position for ring
                                curRing = null;
                                // isWin runs after the board update, so it sees the new position
                                // and counts this drop as a move.
                                win = isWin();

                                sound_eff_Source.clip = tor_DOWN;
                                sound_eff_Source.Play();

                                break;                 // exit from loop
                            }
                        }
                    }

                }

                // Same drop logic as the ring branch, for clicks on a bare rod; a rod click with
                // nothing held does nothing.
                if (hit.transform.gameObject.CompareTag("rod") && curRing != null)   // clicked on rod
                {
                    myTarget = hit.transform.gameObject.transform.position;
                    x = (int)((myTarget.x + 3.75) / 1.5);  // calc X-rod , all rods has fix position
                    for (int j = 0; j < 6; j++)           //search down rod
                    {
                        if (posTors[j, x] == -1)
                        {
                            curRing.GetComponent<Tor>().RingMove(new Vector3(myTarget.x, 3.35f, myTarget.z), new Vector3(myTarget.x, 0.25f + 0.5f * j, myTarget.z));
                            posTors[j, x] = curRing.GetComponent<Tor>().TorID;     // set position for ring
                            curRing = null;
                            win = isWin();

                            sound_eff_Source.clip = tor_DOWN;
                            sound_eff_Source.Play();

                            break;                 // exit from loop
                        }
                    }
                }
            }
        }

        if (win)
        {
            print("WIN");
            panel.SetActive(true);

            sound_eff_Source.clip = game_WIN;
            sound_eff_Source.Play();
        }
    }

    public void PressedStart()
    {
        // Reloading the scene rebuilds the board with a fresh shuffle and resets the move count
        // and panel.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void PressedExit()
    {
        Application.Quit();
    }

    private void GeneratePosTors()
    {
        if( modeGame == 5 )         // level for 5 tors
        {
            // Six levels per rod, but only levels 0–4 are filled below, leaving one free slot on
            // each rod.
            posTors = new int[6, 6];    // init array
            // Five colours times six sizes, IDs 0..29; the material is ID / 6, so each colour is
            // given six IDs in a row.
            arrTors = new GameObject[30];      // init array of torp


            for(var i = 0;i < 30; i++)
            {
                arrTors[i] = Instantiate(prefabTor, Vector3.zero, Quaternion.identity);
                arrTors[i].GetComponent<Tor>().TorID = i;
                arrTors[i].GetComponent<Tor>().Speed = moveSpeed;

                MeshRenderer mr = arrTors[i].GetComponent<MeshRenderer>();
                // Keeps one material from the prefab's list, so the prefab needs at least five.
                mr.materials = new Material[] { mr.materials[i / 6] };      // set colors for torps
                arrTors[i].transform.Rotate(90.0f, 0.0f, 0.0f);
                // Size index i % 6 sets the scale: index 0 gives 16 and index 5 gives 20 * 2.35 =
                // 47, so higher IDs within a colour are larger rings.
                arrTors[i].transform.localScale = new Vector3((float)(20 *(0.8 + 0.31 * (i % 6))),(float)(20 *(0.8 + 0.31 * (i % 6))), 55);
            }

            Shuffle(arrTors);

            // set position tors 
            for(var i = 0;i < 30; i++)
            {
                // After the shuffle, slot i goes to level i / 6 and rod i % 6, filling all six
                // rods to height five.
                posTors[i / 6, i % 6] = arrTors[i].GetComponent<Tor>().TorID;     // set position for torp
                arrTors[i].transform.position = new Vector3(-3.75f + 1.5f * (i % 6), 0.25f + 0.5f * (i / 6), 0);
                }
            for(var i = 0; i < 6; i++)
            {
                // The array starts as zeros, which would read as ring 0, so level 5 is marked
                // empty to free it for moves.
                posTors[5, i] = -1;             // clear top level
            }
        }
    }

    /// <summary>
    /// Swaps each position with a random index anywhere in the array; the int overload of
    /// Random.Range excludes its upper bound, so every index is in range.
    /// </summary>
    private void Shuffle(GameObject[] deck)
    {
        for (var i = 0; i < deck.Length; ++i)
        {
            var temp = deck[i];
            var rand = Random.Range(0, deck.Length);
            deck[i] = deck[rand];
            deck[rand] = temp;
        }
    }

    private bool isWin()
    {
        int n = 0;
        int x;
        
        // Every drop counts as a move, including putting a ring back where it came from.
        n_step += 1;
        score.text = "Ходы : " + n_step.ToString();

        x = 0;
        while (x < 6)
        {
            // Each bottom must be an empty rod (-1 + 1 = 0) or a largest ring, whose ID ends a
            // colour block (5, 11, 17, 23, 29).
            if((posTors[0, x] + 1) % 6 != 0) return false;
            x += 1;
        }

        x = 0;
        while(x < 6)
        {
            int col = -1;
            if (posTors[0, x] != -1)
            {
                int y = 0;
                while(y < 5)
                {
                    // Finds the colour of the bottom ring by matching it against level 0 of
                    // posWin.
                    if(posTors[0, x] == posWin[0, y])
                    {
                        col = y;
                        break;
                    }
                    y += 1;
                }
                print("num col = " + col.ToString());
                if( col != -1)
                {
                    y = 1;
                    while (y < 6)
                    {
                        // Levels 1–5 must match exactly, so a finished rod holds all six rings of
                        // its colour in size order.
                        if(posTors[y, x] != posWin[y, col]) return false;
                        y += 1;
                    }
                    // Sets one bit per completed colour; 31 (binary 11111) means all five are done
                    // and the sixth rod is empty.
                    n |= 1 << col;
                }
            }
            x += 1;
        }
        if(n != 31) return false;

        print("WIN");
        return true;
    }
}
