/*
 * Pooled crack overlay for a block being mined. ShowCrack places it on a chunk cell and resets
 * damage, and SetProgress picks a stage sprite and records a hit. Update hands it back to
 * GameManager's pool once hits stop for hideAfter seconds. HideCrack clears it and moves it far
 * away.
 */
using UnityEngine;

public class BlockCrack : MonoBehaviour {

    public SpriteRenderer spriteRenderer;
    public Sprite[] stages;
    public float hideAfter = 4f;

    [HideInInspector]
    public Chunk chunk;
    [HideInInspector]
    public int x;
    [HideInInspector]
    public int y;
    [HideInInspector]
    public bool isBack;
    [HideInInspector]
    public float damage;

    float lastHit;

    public void ShowCrack(Chunk chunk, int x, int y, bool isBack) {
        this.chunk = chunk;
        this.x = x;
        this.y = y;
        this.isBack = isBack;
        damage = 0f;
        lastHit = Time.time;

        // Cells are half a unit wide, so +0.25 centres the sprite on the cell. Back blocks get z
        // -0.5 and front blocks -1.5.
        transform.position = chunk.cachedPosition + new Vector3(x * 0.5f + 0.25f, y * 0.5f + 0.25f, isBack ? -0.5f : -1.5f);
        gameObject.SetActive(true);
        SetProgress(0f);
    }

    public void SetProgress(float progress) {
        lastHit = Time.time;
        spriteRenderer.enabled = true;
        if (stages != null && stages.Length > 0)
            spriteRenderer.sprite = stages[Mathf.Clamp((int)(progress * stages.Length), 0, stages.Length - 1)];
    }

    public void HideCrack() {
        chunk = null;
        damage = 0f;
        spriteRenderer.enabled = false;
        transform.position = new Vector3(-20000f, 0f, 0f);
    }

    void Update() {
        // Goes back to the pool when the player stops mining
        if (chunk != null && Time.time - lastHit > hideAfter)
            GameManager.Instance.BlockCrackPool = this;
    }
}
