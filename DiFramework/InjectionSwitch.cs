using System;

namespace DiFramework {
    public class InjectionSwitch<Factory, T> where Factory : IFactory<T> {
        [Injection]
        readonly Factory[] providers;
        /// <summary>
        /// Stays default until Activate finds a match; an Activate with no match keeps the previous
        /// selection.
        /// </summary>
        Factory current = default(Factory);
        public void Activate(T type){
            foreach(Factory provider in providers){
                // The first provider whose Type equals the argument wins, so later providers with
                // the same Type are never chosen.
                if(provider.Type.Equals(type)){
                    current = provider;
                    return;
                }
            }
        }
        public Factory Get(){
            return current;
        }
    }
}
