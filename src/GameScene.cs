/*
 * Runs one level of a number-crossword puzzle. Start loads a comma-separated grid from Resources
 * and turns rows and columns whose open cells form one unbroken run of two or more into answer
 * slots. It then lays out shuffled answer tiles at the top of the screen and the cell grid below
 * them. The player taps a tile (NumTouch), and TouchIndexes is called with each touched cell's
 * name; on mouse release, Update sends the touched cells to CheckIndexes, which matches them to a
 * slot so DataAct can fill it, erase it or reject the move. touchAllowed stays false while a move
 * is judged and is set again by delayed coroutines, and once every tile is placed GameSuccess pays
 * coins, advances progress and shows the success screen and an ad.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class GameScene : MonoBehaviour
{
    public GameObject bgTxtPrefab;

    /// <summary>
    /// cellPrefab is instantiated for every open cell; cellFocusPrefab and cellWrongPrefab only
    /// lend their sprites, copied onto existing cells by SetSprite.
    /// </summary>
    public GameObject cellPrefab;
    public GameObject cellTouchPrefab;
    public GameObject cellFocusPrefab;
    public GameObject cellWrongPrefab;

    /// <summary>
    /// The tile's sprite proportions drive the tile layout in GetNumPosArr and the grid's top edge
    /// in Start.
    /// </summary>
    public GameObject numPrefab;

    /// <summary>
    /// Gates Update; it is cleared while a move is judged or animated and set again by Reset,
    /// ShowHint, TouchToggle or CheckIndexes.
    /// </summary>
    bool touchAllowed = true;

    /// <summary>
    /// Placeholder sizes only; GetLevelInfo overwrites both from the level file before any array is
    /// built.
    /// </summary>
    int MAX_ROW = 5;
    int MAX_COL = 5;
    
    /// <summary>
    /// One flag per answer tile, indexed like numInstLst (shuffled tile order), not like myDataLst.
    /// </summary>
    bool[] strDoneArr;

    Vector2[,] gNumPosArr;
    
    /// <summary>
    /// Tile width in screen pixels, written by GetNumPosArr.
    /// </summary>
    float gNumDW = 1;

    Vector2[,] gPosArr;
    /// <summary>
    /// Cell width in screen pixels, written by GetMatrixPos.
    /// </summary>
    float gDW = 1;

    /// <summary>
    /// Null for blocked cells, so code that indexes it should use only cells taken from a slot.
    /// </summary>
    GameObject[,] instArr;

    /// <summary>
    /// valStrArr holds the level's cell strings, which are the answer digits or "-"; valArr holds
    /// -1 for "-" and a random value otherwise, and only its sign is read.
    /// </summary>
    string[,] valStrArr;
    int[,] valArr;

    int[,] fillValArr;  // 입력된 값

    /// <summary>
    /// Index into numInstLst of the selected tile, or -1 when none is selected.
    /// </summary>
    int lastNumIndex = -1;
    /// <summary>
    /// Answer slots: rows top to bottom first, then columns left to right, each cell list in
    /// increasing order.
    /// </summary>
    List<SRC_DATA> myDataLst = new List<SRC_DATA>();
    
    public bool isMouseDown = false;    // Input.GetMouseButtonDown(0) 때문에 순간적인 false값 처리에 문제가 생겨 추가한 변수
    public bool isMouseUp = false;

    /// <summary>
    /// Holds the single live instance; Awake destroys any later copy.
    /// </summary>
    public static GameScene Inst;

    void Awake()
    {
        Application.targetFrameRate = 60;
        // With half-height Screen.height/200, the camera shows Screen.height/100 world units
        // vertically, i.e. 100 screen pixels per world unit.
        Camera.main.orthographicSize = Screen.height / 100f / 2f;
        if (Inst == null) Inst = this;
        else if (Inst != this) Destroy(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        Common.ShowTxtBg(5, bgTxtPrefab);        
        
        // A saved level at or past MAX_LEVEL wraps back to level 0 and is saved.
        int level = Common.GetInt(Common.KEY_CURR_LEVEL);
        if (level >= Common.MAX_LEVEL) {
            level = 0;
            Common.SetInt(Common.KEY_CURR_LEVEL, level);
        }

        // Every array below is sized from the row and column counts this call writes back.
        valStrArr = GetLevelInfo("Data2/lst_" + level.ToString(), ref MAX_ROW, ref MAX_COL);

        valArr = new int[MAX_ROW, MAX_COL];
        for (int i = 0; i < MAX_ROW; i ++) {
            for (int j = 0; j < MAX_COL; j ++) {
                // Only whether a value is negative matters later; the random 0–9 value of an open
                // cell is not its answer.
                if (valStrArr[i, j]=="-") valArr[i, j] = -1;
                else valArr[i, j] = RndInt(0, 10);
            }
        }

        // Must follow valArr, because slot detection reads its signs.
        GetSrcData();

        strDoneArr = new bool[myDataLst.Count];

        // Four tiles per row; gNumDW receives the tile width.
        numPosLst = GetNumPosArr(myDataLst.Count, 4, ref gNumDW);
        List<string> initialStrLst = GetInitialStr();

        // myIndex walks the shuffled answers across the rows, so tile k in numInstLst shows answer
        // k and is named by it, which is how NumTouch and DataAct find tiles again.
        int myIndex = 0;
        for (int i = 0; i < numPosLst.Count; i ++) {
            List<Vector2> row = numPosLst[i];
            for (int j = 0; j < row.Count; j ++) {
                GameObject go_num = InstGO(numPrefab, row[j], gNumDW, Common.L_ORDER);
                go_num.name = initialStrLst[myIndex];
                go_num.GetComponentInChildren<TextMeshPro>().text = initialStrLst[myIndex];
                numInstLst.Add(go_num);
                myIndex ++;
            }
        }

        // The first tile of the bottom row gives the lowest tile centre. tempDW is the tile's
        // on-screen height (width times the sprite's height/width ratio), so a 240-pixel-wide tile
        // with a 2:1 sprite gives tempDW 120 and a grid top 180 pixels below that centre.
        Vector2 screenPos = Camera.main.WorldToScreenPoint(numPosLst[numPosLst.Count-1][0]);

        float tempRatio = (numPrefab.GetComponent<SpriteRenderer>().sprite.rect.height / numPrefab.GetComponent<SpriteRenderer>().sprite.rect.width);
        float tempDW = gNumDW * tempRatio;
        Common.TOP = (screenPos.y - 1.5f * tempDW) / Screen.height;
                
        float yTop = screenPos.y - 1.5f * tempDW;
        gPosArr = GetMatrixPos(MAX_ROW, MAX_COL, ref gDW, yTop);

        // The cell's resting scale, which ScaleUp uses as the base for its pulse.
        SC = gDW / cellPrefab.GetComponent<SpriteRenderer>().sprite.rect.width;

        instArr = new GameObject[MAX_ROW, MAX_COL];
        for (int i = 0; i < MAX_ROW; i ++) {
            for (int j = 0; j < MAX_COL; j ++) {
                if (valStrArr[i, j]!="-") {
                    instArr[i, j] = InstGO(cellPrefab, gPosArr[i, j], gDW, Common.L_ORDER);
                    instArr[i, j].name = MakeName(i, j, valStrArr[i, j]);
                } else instArr[i, j] = null;
            }
        }        

        // -1 marks a cell with no entered value.
        fillValArr = new int[MAX_ROW, MAX_COL];
        for (int i = 0; i < MAX_ROW; i ++) {
            for (int j = 0; j < MAX_COL; j ++) {
                fillValArr[i, j] = -1;
            }
        }

        Debug.Log("Curr Level : " + level.ToString() + " - " + MAX_ROW.ToString() + "," + MAX_COL.ToString());

        // The first play shows the guide and grants COIN_PRICE coins once; later plays show the
        // banner instead.
        if (Common.GetInt(Common.KEY_FIRST_PLAY)==0) {
            Common.SetInt(Common.KEY_FIRST_PLAY, 1);
            GameFace.Inst.canvasGuide.SetActive(true);

            Common.SetInt(Common.KEY_NUM_COIN, Common.GetInt(Common.KEY_NUM_COIN) + Common.COIN_PRICE);
        } else {
            Common.ShowBanner();
        }

        GameFace.Inst.SetTxt(GameFace.Inst.txtCoinNum, Common.GetInt(Common.KEY_NUM_COIN).ToString());
        Common.CreateAds();
        Common.CheckRewards();
    }

    /// <summary>
    /// Collects each slot's answer string in slot order and partly shuffles it to order the tiles.
    /// </summary>
    List<string> GetInitialStr() {
        List<string> lst = new List<string>();
        
        for (int i = 0; i < myDataLst.Count; i ++) {
            lst.Add(myDataLst[i].initialStr);
        }
        
        MessLst(lst, 0.8f);

        return lst;
    }

    /// <summary>
    /// Does Count*r random swaps, rounded up: 10 items with r 0.8 give 8 swaps and 3 items give 3.
    /// a and b may coincide, so some swaps change nothing.
    /// </summary>
    void MessLst(List<string> lst, float r) {
        for (int i = 0; i < lst.Count * r; i ++) {
            int a = RndInt(0, lst.Count);
            int b = RndInt(0, lst.Count);

            string temp = lst[a];
            lst[a] = lst[b];
            lst[b] = temp;
        }
    }

    /// <summary>
    /// Concatenates row and column digits with no separator, e.g. (0,1),(0,2) becomes "0102";
    /// IsSameLst compares lists through this.
    /// </summary>
    string LstToStr(List<INDEX> lst) {
        string str = string.Empty;
        for (int i = 0; i < lst.Count; i ++) {
            str += (lst[i].i).ToString() + (lst[i].j).ToString();
        }

        return str;
    }

    // test
    IEnumerator Test(float waitTime, int _i) {
        yield return new WaitForSeconds(waitTime);
        
        // After waitTime, all cells of slot _i pulse at once, each with a tween duration one
        // TIME_ANI longer than the previous cell's.
        float time = 0;

        List<INDEX> currLst = myDataLst[_i].myLst;
        for (int i = 0; i < currLst.Count; i ++) {
            time += Common.TIME_ANI;
            ScaleUp(currLst[i].i, currLst[i].j, time);
        }
    }

    /// <summary>
    /// Builds one slot per valid row, then one per valid column. For row 2 reading "-,4,7,-",
    /// IsValidRow narrows the range to columns 1–2, giving cells (2,1),(2,2) and answer "47".
    /// </summary>
    void GetSrcData() {
        for (int i = 0; i < MAX_ROW; i ++) {      // rows
            int jStart = 0;
            int jEnd = MAX_COL - 1;

            if (IsValidRow(i, ref jStart, ref jEnd)) {
                List<INDEX> tempLst = new List<INDEX>();
                string initialStr = string.Empty;
                for (int j = jStart; j <= jEnd; j ++) {
                    tempLst.Add(new INDEX(i, j));
                    initialStr += valStrArr[i, j];
                }

                myDataLst.Add(new SRC_DATA(tempLst, initialStr));
            }
        }

        for (int j = 0; j < MAX_COL; j ++) {      // cols
            int iStart = 0;
            int iEnd = MAX_ROW - 1;

            if (IsValidCol(j, ref iStart, ref iEnd)) {
                List<INDEX> tempLst = new List<INDEX>();
                string initialStr = string.Empty;
                for (int i = iStart; i <= iEnd; i ++) {
                    tempLst.Add(new INDEX(i, j));
                    initialStr += valStrArr[i, j];
                }

                myDataLst.Add(new SRC_DATA(tempLst, initialStr));
            }
        }
    }

    /// <summary>
    /// Trims blocked cells from both ends of the row, writing the open range back through jStart
    /// and jEnd. The row is valid only if at least two cells remain and none between them is
    /// blocked, so a row split by a block yields no slot at all.
    /// </summary>
    bool IsValidRow(int row, ref int jStart, ref int jEnd) {
        bool isValid = false;

        int loop_cnt = 0;

        while (jStart < MAX_COL) {
            if (valArr[row, jStart] < 0) {
                jStart ++;
            } else break;

            loop_cnt ++;
            // Both trimming loops share loop_cnt, so the combined step count is capped at 1000.
            if (loop_cnt > 1000) break;
        }

        while (jEnd > 0) {
            if (valArr[row, jEnd] < 0) {
                jEnd --;
            } else break;

            loop_cnt ++;
            if (loop_cnt > 1000) break;
        }

        if (loop_cnt > 1000) Debug.Log("Abnormal !!!!");

        // Equal ends mean a single open cell, and an all-blocked row leaves jStart at MAX_COL and
        // jEnd at 0; neither forms a slot.
        if (jStart >= jEnd) {
            isValid = false;
        } else {
            isValid = true;
            for (int j = jStart + 1; j < jEnd; j ++) {
                if (valArr[row, j] < 0) {
                    isValid = false;
                    break;
                }
            }
        }

        return isValid;
    }

    /// <summary>
    /// Same rules as IsValidRow, applied down a column with iStart and iEnd.
    /// </summary>
    bool IsValidCol(int col, ref int iStart, ref int iEnd) {
        bool isValid = false;

        int loop_cnt = 0;

        while (iStart < MAX_ROW) {
            if (valArr[iStart, col] < 0) {
                iStart ++;
            } else break;

            loop_cnt ++;
            if (loop_cnt > 1000) break;
        }

        while (iEnd > 0) {
            if (valArr[iEnd, col] < 0) {
                iEnd --;
            } else break;

            loop_cnt ++;
            if (loop_cnt > 1000) break;
        }

        if (loop_cnt > 1000) Debug.Log("Abnormal !!!!");

        if (iStart >= iEnd) {
            isValid = false;
        } else {
            isValid = true;
            for (int i = iStart + 1; i < iEnd; i ++) {
                if (valArr[i, col] < 0) {
                    isValid = false;
                    break;
                }
            }
        }

        return isValid;
    }

    string MakeName(int i, int j, string valStr) {
        // Cell names use the form row_column_value; TouchIndexes parses the first two parts back.
        return i.ToString() + "_" + j.ToString() + "_" + valStr;
    }

    void SetStrVal(int i, int j) {
        // Child 0 of a cell holds the digit placed by the player; ShowHint writes hints into child
        // 1.
        instArr[i, j].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text = valStrArr[i, j];
    }

    void SetVal(int i, int j) {
        instArr[i, j].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text = valArr[i, j].ToString();
    }

    void SetVal(int i, int j, string valStr) {
        instArr[i, j].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text = valStr;
    }

    void Update()
    {
        // Releasing with cells touched turns input off and judges the move; CheckIndexes or a
        // later Reset turns it back on.
        if (touchAllowed) {
            if (Input.GetMouseButtonDown(0)) isMouseDown = true;

            if (Input.GetMouseButtonUp(0)) {
                isMouseUp = true;
                isMouseDown = false;

                if (currIndexLst.Count > 0) {
                    touchAllowed = false;
                    CheckIndexes();
                } else currIndexLst.Clear();
            }
        }
    }

    /// <summary>
    /// Cell width is 0.96 of the screen width divided by the larger of rows, columns and 7, shrunk
    /// to myHeight / iCol if the rows would not fit. For a 1080-pixel-wide screen and a 5x5 grid:
    /// iCol 7, width about 148.1, xStart about 169.7.
    /// </summary>
    Vector2[,] GetMatrixPos(int maxRow, int maxCol, ref float _dw, float _yTop) {
        Vector2[,] posArr = new Vector2[maxRow, maxCol];

        int iCol = maxRow;
        if (iCol < maxCol) iCol = maxCol;
        // The floor of 7 keeps small grids from getting very large cells.
        if (iCol < 7) iCol = 7;

        float myWidth = 0.96f * Screen.width;
        float myHeight = _yTop - Common.BOT * Screen.height;
        float designDW = myWidth / iCol;
        if ((maxRow * designDW) > myHeight) {
            designDW = myHeight / iCol;
        }
        _dw = designDW;

        // The grid is centred horizontally, and the rows are placed downward from _yTop.
        float xStart = (Screen.width - maxCol * designDW) / 2f;
        // The first row's centres sit one cell width below _yTop.
        float yTop = _yTop - designDW;

        for (int i = 0; i < maxRow; i ++) {
            // Starting half a cell left of xStart makes the first increment land on the first
            // cell's centre.
            float x = xStart - designDW / 2f;
            for (int j = 0; j < maxCol; j ++) {            
                x += designDW;
                posArr[i, j] = Camera.main.ScreenToWorldPoint(new Vector2(x, yTop));
            }
            yTop -= designDW;
        }

        return posArr;
    }



    /// <summary>
    /// Fits a square area, the smaller of 96% of the screen width and the height between Common.TOP
    /// and Common.BOT, centred vertically in that band, and divides it by the larger of the row and
    /// column counts.
    /// </summary>
    Vector2[,] GetPos(int _numRow, int _numCol, ref float _gSquareWidth) {
        Vector2[,] GridPosArr = new Vector2[_numRow, _numCol];

        float emptyRatio = 0.04f;

        float mySquareWidth = (1f - emptyRatio) * Screen.width;
        float myHeight = (Common.TOP - Common.BOT) * Screen.height;
        if(mySquareWidth > myHeight) mySquareWidth = myHeight;

        int iCol = _numCol;
        if (iCol < _numRow) iCol = _numRow;

        float squareWidth = mySquareWidth / iCol;
        _gSquareWidth = squareWidth;

        float xStart = (Screen.width - squareWidth * _numCol) / 2f;

        float empty_height = (myHeight - mySquareWidth) / 2f;
        float yTop = Common.TOP * Screen.height - empty_height;

        yTop += squareWidth / 2f;

        for (int i = 0; i < _numRow; i ++) {
            float x = xStart - squareWidth / 2f;
            yTop -= squareWidth;

            for (int j = 0; j < _numCol; j ++) {
                x += squareWidth;
                GridPosArr[i, j] = Camera.main.ScreenToWorldPoint(new Vector2(x, yTop));
            }
        }

        return GridPosArr;
    }

    /// <summary>
    /// Scales the instance so the sprite's pixel width maps to _dw: a 200-pixel-wide sprite with
    /// _dw 100 gets scale 0.5.
    /// </summary>
    GameObject InstGO(GameObject _go, Vector2 _pos, float _dw, int zOrder) {
        GameObject obj = Instantiate(_go, _pos, Quaternion.identity);

        float sc = _dw / obj.GetComponent<SpriteRenderer>().sprite.rect.width;
        obj.transform.localScale = new Vector2(sc, sc);
        obj.GetComponent<SpriteRenderer>().sortingOrder = zOrder;

        return obj;
    }

    int RndInt(int start, int end) {
        // The int overload of Random.Range excludes end, so RndInt(0, 10) returns 0 to 9.
        return Random.Range(start, end);
    }

    /// <summary>
    /// Reads one grid row per line and one cell per comma-separated field; the row count is the
    /// number of lines and the column count comes from the first line only.
    /// </summary>
    string[,] GetLevelInfo(string fileName, ref int maxRow, ref int maxCol) {
        List<string> strLst = new List<string>();
        TextAsset ta = Resources.Load(fileName) as TextAsset;
        string[] vals = ta.text.Split('\n');

        for (int i = 0; i < vals.Length; i ++) {
            // Strips the carriage return left by files with CRLF line endings.
            vals[i] = vals[i].Replace("\n", string.Empty).Replace("\r", string.Empty);
            strLst.Add(vals[i]);
        }

        maxRow = strLst.Count;
        maxCol = strLst[0].Split(',').Length;
        string[,] arr = new string[maxRow, maxCol];

        for (int i = 0; i < strLst.Count; i ++) {
            string[] valArr = strLst[i].Split(',');
            for (int j = 0; j < valArr.Length; j ++) {
                arr[i, j] = valArr[j];
            }
        }

        return arr;
    }










    /// <summary>
    /// Cells dragged over during the current touch, in the order they were touched.
    /// </summary>
    List<INDEX> currIndexLst = new List<INDEX>();

    // TOUCHED
    public void TouchIndexes(string _names) {        
        // Only names with exactly three underscore-separated parts count. Each call appends and
        // pulses the cell, even for a cell already in the list.
        string[] arr = _names.Split('_');

        if (arr.Length == 3) {
            int i = int.Parse(arr[0]);
            int j = int.Parse(arr[1]);

            currIndexLst.Add(new INDEX(i, j));

            ScaleUp(i, j, Common.TIME_SCALE);
        }
    }

    /// <summary>
    /// Returns the first tile whose name, its answer string, matches, or -1; tiles with equal
    /// answers share a name.
    /// </summary>
    int GetNumByName(string _myName) {
        int index = -1;

        for (int i = 0; i < numInstLst.Count; i ++) {
            if (numInstLst[i].name==_myName) {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Answer string of the selected tile, or empty when none is selected.
    /// </summary>
    string currNum = string.Empty;
    List<GameObject> numInstLst = new List<GameObject>();

    List<List<Vector2>> numPosLst = new List<List<Vector2>>();
 
    /// <summary>
    /// Tiles already placed are ignored. Tapping the selected tile deselects it and returns the
    /// cells of same-length slots to the normal sprite; tapping another tile moves the focus colour
    /// to it and highlights only the empty slots of its length.
    /// </summary>
    public void NumTouch(string _name) {
        int index = GetNumByName(_name);

        if (index > -1 && strDoneArr[index]==false) {
            if (lastNumIndex == index) {
                SetColor(numInstLst[index], Common.normalColor);

                currNum = string.Empty;
                lastNumIndex = -1;

                ResetToNormal(_name.Length, cellPrefab);
            } else {
                if (lastNumIndex > -1) {
                    SetColor(numInstLst[lastNumIndex], Common.normalColor);
                }

                SetColor(numInstLst[index], Common.focusColor);
                lastNumIndex = index;
                
                currNum = _name;

                // All slot cells are reset first so highlights left from a previous tile of
                // another length are cleared.
                ResetToNormal();
                SetFocus(_name.Length, cellFocusPrefab);
            } 
        }
    }

    /// <summary>
    /// Restores the normal sprite on every cell of every slot.
    /// </summary>
    void ResetToNormal() {
        for (int i = 0; i < myDataLst.Count; i ++) {
            for (int j = 0; j < myDataLst[i].myLst.Count; j ++) {
                int ii = myDataLst[i].myLst[j].i;
                int jj = myDataLst[i].myLst[j].j;

                SetSprite(ii, jj, cellPrefab);
            }
        }
    }

    /// <summary>
    /// Sets _go's sprite on every cell of each slot whose answer has num_length characters, filled
    /// or not.
    /// </summary>
    void ResetToNormal(int num_length, GameObject _go) {
        for (int i = 0; i < myDataLst.Count; i ++) {
            if (myDataLst[i].initialStr.Length == num_length) {
                for (int j = 0; j < myDataLst[i].myLst.Count; j ++) {
                    int ii = myDataLst[i].myLst[j].i;
                    int jj = myDataLst[i].myLst[j].j;

                    SetSprite(ii, jj, _go);
                }
            }
        }
    }

    /// <summary>
    /// Like ResetToNormal for one length, but only slots with no fillStr get the sprite, so filled
    /// slots are never highlighted.
    /// </summary>
    void SetFocus(int num_length, GameObject _go) {
        for (int i = 0; i < myDataLst.Count; i ++) {
            if ((myDataLst[i].initialStr.Length == num_length) && (myDataLst[i].fillStr.Equals(string.Empty))) {
                for (int j = 0; j < myDataLst[i].myLst.Count; j ++) {
                    int ii = myDataLst[i].myLst[j].i;
                    int jj = myDataLst[i].myLst[j].j;

                    SetSprite(ii, jj, _go);
                }
            }
        }
    }

    void SetColor(GameObject _go, Color32 _color) {
        _go.GetComponentInChildren<TextMeshPro>().color = _color;
    }

    void ScaleUp(int i, int j, float timeScale) {
        // Yoyo with 2 loops grows the cell to 1.1 times its resting scale and back, each leg
        // lasting timeScale.
        instArr[i, j].transform.DOScale(1.1f * SC, timeScale).SetLoops(2, LoopType.Yoyo);
    }

    void SetSprite(int i, int j, GameObject _go) {
        // Copies only the sprite, so the cell keeps its scale and child text.
        instArr[i, j].GetComponent<SpriteRenderer>().sprite = _go.GetComponent<SpriteRenderer>().sprite;
    }

    float SC = 1f;

    /// <summary>
    /// Finds a slot with as many cells as were touched and the same cells in either direction, and
    /// hands it to DataAct. With no match, touch is re-enabled and the list cleared at once.
    /// </summary>
    void CheckIndexes() {
        bool isCorrect = false;
        int index = -1;

        int length = currIndexLst.Count;
        for (int i = 0; i < myDataLst.Count; i ++) {
            if (myDataLst[i].myLst.Count == length) {
                // A failed forward comparison leaves currIndexLst reversed, so on a match the list
                // is in the slot's stored order.
                if (IsSameLst(currIndexLst, myDataLst[i].myLst)) {
                    Debug.Log("Yes - same list");
                    isCorrect = true;
                    index = i;

                    DataAct(index);
                    break;
                } else if (isCorrect) break;
            }
        }

        if (!isCorrect) {
            touchAllowed = true;
            currIndexLst.Clear();
        }
    }

    /// <summary>
    /// Position of cell (i,j) within lst, or -1 if absent.
    /// </summary>
    int GetCrossPos(int i, int j, List<INDEX> lst) {
        int pos = -1;

        for (int k = 0; k < lst.Count; k ++) {
            if ((i==lst[k].i)&&(j==lst[k].j)) {
                pos = k;
                break;
            }
        }

        return pos;
    }

    string GetCellValStr(int i, int j) {
        // Reads the digit currently shown in child 0, which SetCellVal writes after a delay.
        return instArr[i, j].transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text;
    }
    
    void DataAct(int index) {
        Debug.Log("Index : " + index);
        Debug.Log(currNum);

        // There are three cases. An empty slot with a number of its length selected is filled. A
        // filled slot with no number selected is erased. Any other case just resets touch.
        if (myDataLst[index].fillStr.Equals(string.Empty)) {
            // The fill is judged only by length and by agreement with digits already shown where
            // filled crossing slots cross this one, not against the slot's own answer string.
            if ((currNum.Equals(string.Empty) == false) && (currNum.Length == currIndexLst.Count)) {
                List<INDEX> crossCellLst = GetCrossCellLst(currIndexLst, index);
                Debug.Log("Cross cell lst : " + crossCellLst.Count);

                bool isSameVal = true;
                for (int i = 0; i < crossCellLst.Count; i ++) {
                    int pos = GetCrossPos(crossCellLst[i].i, crossCellLst[i].j, currIndexLst);
                    // Example: currNum "47" on cells (2,1),(2,2), and a filled column through
                    // (2,2) shows "7" there; pos is 1 and currNum[1] is '7', so the fill stands.
                    if (GetCellValStr(crossCellLst[i].i, crossCellLst[i].j) != currNum[pos].ToString()) {
                        isSameVal = false;
                    }
                }

                if (isSameVal) {
                    myDataLst[index].fillStr = currNum;
                    LstDirRight(currIndexLst);

                    // lastNumIndex still points to the selected tile here; it is cleared only
                    // after the tile is marked done.
                    strDoneArr[lastNumIndex] = true;
                    SetColor(numInstLst[lastNumIndex], Common.doneColor);

                    SetCellVals(currIndexLst, currNum);

                    lastNumIndex = -1;

                    ResetToNormal(currNum.Length, cellPrefab);

                    currNum = string.Empty;
                } else {
                    WrongChoice(currIndexLst);

                    StartCoroutine(Reset(Common.TIME_ANI));
                }
                 
            }  else StartCoroutine(Reset(Common.TIME_ANI));
        } else if (currNum.Equals(string.Empty)) {  // fill o, new num x -> erase
            string currNumStr = myDataLst[index].fillStr;
            myDataLst[index].fillStr = string.Empty;
            // Filled crossing slots keep their shared digits, so those cells are dropped from the
            // touched list before erasing.
            List<INDEX> tempLst = GetCellsToErase(currIndexLst, index);
            Debug.Log("Erasing : " + tempLst.Count);

            if (IsSameLst(tempLst, myDataLst[index].myLst)) {
                Debug.Log("Yesssss ...");
            } else {
                Debug.Log("Noooo ... ");
            }

            EraseVals(tempLst);
            
            // The erased answer's tile becomes selectable again.
            int numIndex = GetNumByName(currNumStr);
            if (numIndex > -1) {
                strDoneArr[numIndex] = false;

                SetColor(numInstLst[numIndex], Common.normalColor);
            }
        } else {
            StartCoroutine(Reset(Common.TIME_ANI));
        }
    }

    /// <summary>
    /// Shows the wrong sprite on each touched cell and restores that cell's previous sprite after
    /// TIME_ANI.
    /// </summary>
    void WrongChoice(List<INDEX> lst) {
        Debug.Log(currNum);

        for (int i = 0; i < lst.Count; i ++) {
            Sprite currSpr = instArr[lst[i].i, lst[i].j].GetComponent<SpriteRenderer>().sprite;

            SetSprite(lst[i].i, lst[i].j, cellWrongPrefab);
            StartCoroutine(ResetSprite(Common.TIME_ANI, lst[i].i, lst[i].j, currSpr));
        }
    }

    IEnumerator ResetSprite(float waitTime, int i, int j, Sprite _spr) {
        yield return new WaitForSeconds(waitTime);

        instArr[i, j].GetComponent<SpriteRenderer>().sprite = _spr;
    }

    /// <summary>
    /// Removes from lst, in place, every cell shared with another filled slot and returns that same
    /// list object. Slot index itself is skipped.
    /// </summary>
    List<INDEX> GetCellsToErase(List<INDEX> lst, int index) {
        List<INDEX> tempLst = new List<INDEX>();
        for (int i = 0; i < myDataLst.Count; i ++) {
            if ((i != index)&&(myDataLst[i].fillStr != string.Empty)) {
                INDEX crossCell = GetCrossCell(lst, myDataLst[i].myLst);
                if (crossCell.i > -1) {
                    tempLst.Add(new INDEX(crossCell.i, crossCell.j));
                }
            }
        }

        for (int i = 0; i < tempLst.Count; i ++) {
            int index2 = -1;
            for (int j = 0; j < lst.Count; j ++) {
                if ((tempLst[i].i == lst[j].i)&&(tempLst[i].j == lst[j].j)) {
                    index2 = j;
                    break;
                }
            }
            if (index2 > -1) lst.RemoveAt(index2);
        }        

        return lst;
    }

    /// <summary>
    /// Lists one crossing cell for each other filled slot that shares a cell with srcLst.
    /// </summary>
    List<INDEX> GetCrossCellLst(List<INDEX> srcLst, int index) {
        List<INDEX> tempLst = new List<INDEX>();
        for (int i = 0; i < myDataLst.Count; i ++) {
            if ((i != index)&&(myDataLst[i].fillStr.Equals(string.Empty)==false)) {
                INDEX crossCell = GetCrossCell(srcLst, myDataLst[i].myLst);
                if (crossCell.i > -1) {
                    tempLst.Add(new INDEX(crossCell.i, crossCell.j));
                }
            }
        }

        return tempLst;
    }

    /// <summary>
    /// Returns the first cell of srcLst also found in desLst, or (-1,-1) when none is; a row slot
    /// and a column slot share at most one cell.
    /// </summary>
    INDEX GetCrossCell(List<INDEX> srcLst, List<INDEX> desLst) {
        INDEX crossCell = new INDEX(-1, -1);

        for (int i = 0; i < srcLst.Count; i ++) {
            // find same src cell
            bool isSame = false;
            for (int j = 0; j < desLst.Count; j ++) {
                if ((srcLst[i].i == desLst[j].i)&&(srcLst[i].j == desLst[j].j)) {
                    crossCell.i = srcLst[i].i;
                    crossCell.j = srcLst[i].j;
                    isSame = true;
                    break;
                }
            }
            if (isSame) break;
        }

        return crossCell;
    }

    void EraseVals(List<INDEX> lst) {
        float tempTime = 0;
        for (int i = 0; i < lst.Count; i ++) {
            tempTime += Common.TIME_FILL_VAL;
            StartCoroutine(EraseVal(tempTime, lst[i].i, lst[i].j));
        }
        // Touch is re-enabled after the last staggered erase, or at once when every cell is shared.
        StartCoroutine(Reset(tempTime));
    }

    IEnumerator EraseVal(float waitTime, int i, int j) {
        yield return new WaitForSeconds(waitTime);

        // Clears only child 0, so any hint shown in child 1 stays.
        SetVal(i, j, string.Empty);
    }

    /// <summary>
    /// Ends a move after waitTime: clears the touched cells and re-enables input.
    /// </summary>
    IEnumerator Reset(float waitTime) {
        yield return new WaitForSeconds(waitTime);

        currIndexLst.Clear();
        touchAllowed = true;
    }














    /// <summary>
    /// Digit k of numStr goes into lst[k], shown after (k+1)·TIME_FILL_VAL; the completion check
    /// gets the last digit's delay so input returns only after the final digit appears.
    /// </summary>
    void SetCellVals(List<INDEX> lst, string numStr) {
        float tempTime = 0;
        for (int i = 0; i < lst.Count; i ++) {
            tempTime += Common.TIME_FILL_VAL;
            StartCoroutine(SetCellVal(tempTime, lst[i].i, lst[i].j, numStr[i].ToString()));

            if (i == lst.Count - 1) CheckComplete(tempTime);
        }
    }

    /// <summary>
    /// On completion touch stays off and the success flow starts; otherwise touch returns once the
    /// digits are shown.
    /// </summary>
    void CheckComplete(float _time) {
        if (IsCompleted()) {
            Debug.Log("All done !!!");
            touchAllowed = false;

            GameSS();
        } else {
            StartCoroutine(Reset(_time));
        }
    }

    bool IsCompleted() {
        // True only when every tile's flag is set.
        bool isDone = true;

        for (int i = 0; i < strDoneArr.Length; i ++) {
            if (strDoneArr[i] == false) {
                isDone = false;
                break;
            }
        }

        return isDone;
    }

    IEnumerator SetCellVal(float waitTime, int i, int j, string valStr) {
        yield return new WaitForSeconds(waitTime);

        SetVal(i, j, valStr);
    }

    void SetFillVals(List<INDEX> lst, string numStr) {
        for (int i = 0; i < lst.Count; i ++) {
            // Stores each digit of numStr as an int in fillValArr at the matching cell.
            fillValArr[lst[i].i, lst[i].j] = int.Parse(numStr[i].ToString());
        }
    }

    /// <summary>
    /// Orders a slot's cells left to right or top to bottom, judged from the first two cells, so it
    /// needs at least two entries.
    /// </summary>
    void LstDirRight(List<INDEX> lst) {
        // determine orientation
        if (lst[0].i == lst[1].i) {
            if (lst[0].j > lst[1].j) LstReverse(lst);
        } else {
            if (lst[0].i > lst[1].i) LstReverse(lst);
        }
    }

    /// <summary>
    /// Compares by coordinate string, first forward, then after reversing srcLst in place; the
    /// caller's list stays reversed when the forward check fails.
    /// </summary>
    bool IsSameLst(List<INDEX> srcLst, List<INDEX> desLst) {
        bool isSame = true;

        string str1 = LstToStr(srcLst);
        string str2 = LstToStr(desLst);

        if (str1 == str2) isSame = true;
        else {
            LstReverse(srcLst);
            str1 = LstToStr(srcLst);

            if (str1 != str2) isSame = false;
            else isSame = true;
        }
        
        return isSame;
    }

    void LstReverse(List<INDEX> lst) {
        int length = lst.Count;
        
        // Swaps coordinates inside the objects, not the list entries; these field assignments
        // compile only if INDEX is a class, so other lists holding the same objects see the
        // change.
        for (int i = 0; i < lst.Count / 2; i ++) {
            int a = lst[i].i;
            int b = lst[i].j;

            lst[i].i = lst[length - i - 1].i;
            lst[i].j = lst[length - i - 1].j;

            lst[length - i - 1].i = a;
            lst[length - i - 1].j = b;
        }
    }

    /// <summary>
    /// Tile width is Screen.width/(numCol+0.5). Full rows use a gap of the leftover width divided
    /// by numCol+0.5, and the last partial row spreads its tiles evenly. For 1080 pixels and 4
    /// columns: width 240, gap about 26.7, centres about 146.7, 413.3, 680 and 946.7.
    /// </summary>
    List<List<Vector2>> GetNumPosArr(int num, int numCol, ref float _gDW) {
        List<List<Vector2>> posLst = new List<List<Vector2>>();

        int row = num / numCol;
        int numLastRow = num % numCol;
        float w = Screen.width / (numCol + 0.5f);
        float space = (Screen.width - numCol * w) / (numCol + 0.5f);

        float space2 = 1;
        if (numLastRow > 0) space2 = (Screen.width - numLastRow * w) / (numLastRow + 1);

        float numPrefabHeight = numPrefab.GetComponent<SpriteRenderer>().sprite.rect.height;
        float ratio = w / numPrefab.GetComponent<SpriteRenderer>().sprite.rect.width;

        float h = 1.1f * (numPrefabHeight * ratio);

        // Rows start at 90% of the screen height and step down by 1.1 tile heights; after the loop
        // yy is the partial row's height.
        float yy = 0.9f * Screen.height;
        for (int i = 0; i < row; i ++) {
            float xx = -1.0f * w / 2f;
            List<Vector2> temp = new List<Vector2>();
            for (int j = 0; j < numCol; j ++) {
                xx += w + space;
                
                Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector2(xx, yy));
                temp.Add(pos);
            }
            posLst.Add(temp);
            
            yy -= h;
        }

        if (numLastRow > 0) {
            List<Vector2> tempLst = new List<Vector2>();
            
            float xx = -1.0f * w / 2f;
            for (int j = 0; j < numLastRow; j ++) {
                xx += w + space2;

                Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector2(xx, yy));
                tempLst.Add(pos);
            }
            posLst.Add(tempLst);
        }

        _gDW = w;
        return posLst;
    }

    /// <summary>
    /// Shows a hint after waitTime and re-enables input, clearing both mouse flags so a stale press
    /// is not read.
    /// </summary>
    public IEnumerator ShowHint(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        ShowHint();
        touchAllowed = true;
        isMouseDown = false;
        isMouseUp = false;
    }

    void ShowHint() {
        // Picks a random slot whose hint has not been shown and writes its answer digits into
        // child 1 of its cells; when every slot has been hinted, nothing changes.
        List<int> hintablePoints = new List<int>();
        for (int i = 0; i < myDataLst.Count; i ++) {
            if (myDataLst[i].hintExposed) continue;
            else hintablePoints.Add(i);
        }

        if (hintablePoints.Count > 0) {
            int hintIndex = hintablePoints[RndInt(0, hintablePoints.Count)];
            List<INDEX> tempLst = myDataLst[hintIndex].myLst;
            for (int i = 0; i < tempLst.Count; i ++) {
                instArr[tempLst[i].i, tempLst[i].j].transform.GetChild(1).GetComponentInChildren<TextMeshPro>().text = myDataLst[hintIndex].initialStr[i].ToString();
            }

            myDataLst[hintIndex].hintExposed = true;
        }
    }



    // touchAllowed
    public void TouchToggle(bool b) {
        // Sets the input gate directly, with no delay and without touching the mouse flags.
        touchAllowed = b;
    }

    public bool TouchAllowedState() {
        return touchAllowed;
    }

    public IEnumerator TouchToggle(float waitTime, bool b) {
        // Sets the gate after waitTime and clears both mouse flags.
        yield return new WaitForSeconds(waitTime);
        touchAllowed = b;
        isMouseDown = false;
        isMouseUp = false;
    }    









    public void GameSS() {
        // Waits 1.2 seconds before the success screen.
        StartCoroutine(GameSuccess(1.2f));
    }

    IEnumerator GameSuccess(float waitTime) {
        yield return new WaitForSeconds(waitTime);

        int currLevel = Common.GetInt(Common.KEY_CURR_LEVEL);
        int maxReachLevel = Common.GetInt(Common.KEY_MAX_REACH_LEVEL);

        // Coins are paid only when the finished level is the furthest one reached, and that mark
        // advances unless it is already the last level; replays hide the coin display instead.
        if (currLevel == maxReachLevel) {
            Common.SetInt(Common.KEY_NUM_COIN, Common.GetInt(Common.KEY_NUM_COIN) + Common.COIN_BONUS);
            if (maxReachLevel < Common.MAX_LEVEL - 1) Common.SetInt(Common.KEY_MAX_REACH_LEVEL, maxReachLevel + 1);
        } else {
            GameFace.Inst.txtCoin.gameObject.SetActive(false);
            GameFace.Inst.imgCoin.gameObject.SetActive(false);
        }

        GameFace.Inst.SetCanvasVisible(GameFace.Inst.canvasSS, true);
        Common.HideBanner();
        
        // The ad is shown 0.15 seconds after the success canvas appears and the banner is hidden.
        StartCoroutine(ShowAds(0.15f));
    }

    IEnumerator ShowAds(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        Common.ShowAds();
    }


    // Test
    public void BtnTest() {
        // Advances the saved level, stopping at the last one, and reloads the scene so Start
        // builds that level.
        int level = Common.GetInt(Common.KEY_CURR_LEVEL);
        if (level < Common.MAX_LEVEL - 1) Common.SetInt(Common.KEY_CURR_LEVEL, level + 1);

        SceneManager.LoadScene("GameScene");
    }

    public void RewardSuccess() {
        // Adds COIN_PRICE coins, updates the counter, closes the more-coins canvas and re-enables
        // touch 0.1 seconds later.
        int numCoin = Common.GetInt(Common.KEY_NUM_COIN) + Common.COIN_PRICE;        
        Common.SetInt(Common.KEY_NUM_COIN, numCoin);
        GameFace.Inst.SetTxt(GameFace.Inst.txtCoinNum, numCoin.ToString());

        GameFace.Inst.canvasMoreCoin.SetActive(false);

        StartCoroutine(TouchToggle(0.1f, true));

        Common.ShowBanner();
    }
}
