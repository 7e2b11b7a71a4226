/*
 * Animates a power-up barrier in and out: a mesh scales with DOTween, an idle visual effect plays,
 * and the barrier shader's _VisibleRange vector is swept over time. Awake puts everything in the
 * hidden state. Reveal and Hide are coroutines the caller runs, each moving between the hidden and
 * shown states.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class PowerupVisualManager : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private GameObject effectMesh;
    [SerializeField] private GameObject effectBarrier;
    [SerializeField] private VisualEffect idleEffect;

    [Header("Show/Hide the barrier props")]
    [SerializeField] private float revealDuration = 1;
    private float hideDuration = 1;

    public float RevealDuration => revealDuration;
    public float HideDuration => hideDuration;

    [SerializeField] private int visibleRangeID = 0;
    private Vector3 initalEffectMesh;

    public void Awake()
    {
        // Any value set in the inspector is replaced here by the shader property's ID.
        visibleRangeID = Shader.PropertyToID("_VisibleRange");
        // Keeps the authored scale as the target for Reveal, then starts the mesh at zero.
        initalEffectMesh = effectMesh.transform.localScale;
        effectMesh.transform.localScale = Vector3.zero;

        effectMesh.SetActive(false);
        idleEffect.Stop();

        // Reading .material gives this renderer its own material instance, so changing the vector
        // does not affect other renderers that share the material.
        effectBarrier.GetComponent<MeshRenderer>().material.SetVector(visibleRangeID, new Vector4(1, 1));

     
    }

    public void Update()
    {

    }

    public IEnumerator Reveal()
    {
        idleEffect.Play();
        effectMesh.SetActive(true);
        effectMesh.transform.DOScale(initalEffectMesh, revealDuration).SetEase(Ease.OutBounce);

        Material barrierMaterial = effectBarrier.GetComponent<MeshRenderer>().material;
        float startTime = Time.time;
        float currentTime = startTime;

        while (currentTime - startTime < revealDuration)
        {
            currentTime = Time.time;

            // Fraction of time elapsed: 0.5 s into a 1 s reveal gives y = 0.5.
            float norm = (currentTime - startTime) / revealDuration;
            barrierMaterial.SetVector(visibleRangeID, new Vector4(0, norm));
            Debug.Log(norm);
            yield return null;
        }

        // Writes the end value exactly, because the last loop pass may stop short of 1 or go past
        // it.
        barrierMaterial.SetVector(visibleRangeID, new Vector4(0, 1));
    }

    public IEnumerator Hide()
    {
        effectMesh.transform.DOScale(Vector3.zero, revealDuration).SetEase(Ease.OutExpo);

        Material barrierMaterial = effectBarrier.GetComponent<MeshRenderer>().material;
        float startTime = Time.time;
        float currentTime = startTime;

        while (currentTime - startTime < revealDuration)
        {
            currentTime = Time.time;

            float norm = (currentTime - startTime) / revealDuration;
            // Here x sweeps from 0 to 1 while y stays at 1, ending at (1, 1), the hidden value
            // Awake sets.
            barrierMaterial.SetVector(visibleRangeID, new Vector4(norm, 1));

            yield return null;
        }

        effectMesh.SetActive(false);
        idleEffect.Stop();

        barrierMaterial.SetVector(visibleRangeID, new Vector4(1, 1));
    }

}
