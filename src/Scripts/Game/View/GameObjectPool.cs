/*
 * Reuses instances of a MonoBehaviour prefab. Idle objects wait in a queue, and handed-out ones
 * are tracked in a list so they can all be returned at once. Objects are instantiated on demand
 * when the queue is empty, or up front by the capacity constructor. Optional callbacks run on
 * creation, on hand-out and after return. CreateAction only affects objects created after it is
 * set, so it never reaches those built by the capacity constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solitaire.Game.View
{
    public class GameObjectPool<T> where T : MonoBehaviour
    {
        private Queue<T>    pool;
        private List<T>     used;

        public T            Prefab { get; private set; }

        public Action<T>    GetAction { get; set; }

        public Action<T>    CreateAction { get; set; }

        public Action<T>    ReturnAction { get; set; }

        public GameObjectPool(T Prefab)
        {
            pool = new Queue<T>();
            used = new List<T>();

            this.Prefab = Prefab;
        } //GameObjectPool

        public GameObjectPool(T Prefab, int capacity)
        {
            pool = new Queue<T>();
            used = new List<T>(capacity);

            this.Prefab = Prefab;

            for(int i=0; i<capacity; i++)
            {
                enqueueNewObject();
            } //for
        } //GameObjectPool

        private void enqueueNewObject()
        {
            T newObj = GameObject.Instantiate<T>(this.Prefab);
            if(CreateAction != null)
            {
                CreateAction(newObj);
            } //if

            pool.Enqueue(newObj);
        } //enqueueNewObject

        /// <summary>
        /// Grows by one when the queue is empty, so a pool built without a capacity creates each
        /// object on its first request. GetAction runs before the object is activated.
        /// </summary>
        public T GetObject()
        {
            if(pool.Count == 0)
            {
                enqueueNewObject();
            } //if

            T result = pool.Dequeue();
            used.Add(result);

            if(GetAction != null)
            {
                GetAction(result);
            } //if

            result.gameObject.SetActive(true);
            return result;
        } //GetObject

        public T GetObject(Transform parent)
        {
            T result = GetObject();
            result.transform.SetParent(parent, false);
            return result;
        } //GetObject

        public List<T> GetObjects(int num)
        {
            List<T> result = new List<T>(num);

            for(int i=0; i<num; i++)
            {
                result.Add(GetObject());
            } //for

            return result;
        } //GetObjects

        /// <summary>
        /// Deactivates the object, then resets its parent, scale, rotation and local position, so
        /// the next GetObject starts from default transform values. ReturnAction runs after this
        /// reset.
        /// </summary>
        public void ReturnObject(T obj)
        {
            used.Remove(obj);
            pool.Enqueue(obj);

            obj.gameObject.SetActive(false);
            obj.transform.SetParent(null);
            obj.transform.localScale = Vector3.one;
            obj.transform.rotation = Quaternion.identity;
            obj.transform.localPosition = Vector3.zero;

            if(ReturnAction != null)
            {
                ReturnAction(obj);
            } //if
        } //ReturnObject

        public void ReturnObjects(IEnumerable<T> objects)
        {
            foreach(var i in objects)
            {
                ReturnObject(i);
            } //foreach
        } //ReturnObjects

        public void ReturnAllObjects()
        {
            // Iterates backwards because ReturnObject removes each item from used, which would
            // shift the later indexes.
            for(int i=used.Count - 1; i >= 0; i--)
            {
                ReturnObject(used[i]);
            } //for
        } //ReturnAllObjects
    } //GameObjectPool<T>
} //namespace
