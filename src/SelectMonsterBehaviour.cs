/*
 * Marks a selectable target: on start it plays the particle effect on its object, destroys the
 * object once that effect stops, and on a click raises OnRealeseSkiilEvent with its skillKey and
 * itself. Without a ParticleSystem the object stays until destroyed elsewhere.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SelectMonsterBehaviour : MonoBehaviour 
{
    public string skillKey;

    public MPos pos;

    public EventTriggerListener listener;

    private ParticleSystem particle;

    public event Action<string, MonoBehaviour, MonoBehaviour> OnRealeseSkiilEvent;

    void Start()
    {
        if (null == listener)
        {
            // listener must be assigned or present on this object, since Start subscribes to it
            // unconditionally.
            listener = gameObject.GetComponent<EventTriggerListener>();
        }

        if (null == particle)
        {
            particle = gameObject.GetComponent<ParticleSystem>();
        }

        //初始话目标选中特效播放
        if (particle != null)
        {
            particle.Play();
        }

        listener.onPointerClick.AddListener(OnClick);
    }

    void Update()
    {
        //判断选中特效播放完毕后，销毁
        if (particle != null && particle.isStopped)
        {
            Destroy(gameObject);
        }
    }

    public void OnClick(PointerEventData eventData)
    {
        // The manager handler is added on every click and removes itself when it runs, so each
        // click invokes it once.
        OnRealeseSkiilEvent += SkillTriggerMgr.Instance.OnRealeseSkiilEvent;

        //触发选中的事件
        if (OnRealeseSkiilEvent != null)
        {
            // The behaviour is passed as both MonoBehaviour arguments.
            OnRealeseSkiilEvent(skillKey, this, this);
        }
    }
}
