/*
 * Supplies a fixed list of RSA public keys as XML strings. The class holds no state: its single
 * static property builds the list on demand, and because the class is internal, only code in this
 * assembly can reach it. Each entry uses the RSAKeyValue layout that RSA.FromXmlString reads and
 * carries only Modulus and Exponent. A key loaded from it can therefore verify signatures or
 * encrypt, but cannot sign or decrypt.
 */
using System.Security.Cryptography;

namespace BelsaBex.Communications.Utils;

/// <summary>
/// Contains the RSA key store for use in Gen-II communications.
/// </summary>
internal class Gen2RsaKeys
{
    /// <summary>
    /// Eighteen entries, at indexes 0 to 17. Position is the only thing that tells entries apart
    /// here. Inserting, removing or reordering a string shifts the key that every later index
    /// returns, so any code that picks a key by its index would silently get a different one.
    /// </summary>
    public static string[] Ots1RsaKeys
    {
        // Each read runs the collection expression again, so every call allocates a new string[]
        // that holds references to the same interned literal strings. A caller that writes into
        // the returned array changes only its own array, and the next read still sees the original
        // list. Reading the property inside a loop costs one allocation per access, while reading
        // it once into a local costs one.
        get
        {
            // Each entry is a complete XML element whose Modulus and Exponent hold base64 text.
            // None of them contains private-key elements such as D, P or Q. Every string must stay
            // a whole, well-formed RSAKeyValue element with these exact element names, or loading
            // that key fails.
            return
            [
                "<RSAKeyValue><Modulus>jFb3FKz7c0DegSuS+Ci/Ew93EtT2ck0fo2NYbkovRhVTLROUbf50aSFbKi+ghZBVDyepTsTxOSsQSQT9maPsWwrzMRmWexoJElDjHRDIiUuyuLQECAymMQNEqlkt0lb2vK5vAuoRYkj0H86ER/mA7rIb5HQ6nfejkc+GrdMXc1k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>pa3756siZZmaItHX6G0bCqIZQmx7ymTKy/D4VqVBxT07kLDnOHnasz5O1DOJrrHgHVoCpSI3FvcmjvLWT46k043jp1JPgCE235pNvgyZJBlIpCw+itGmwZNM93amHO6UsBT4VjzA+gQaR2N2NraWM79DraCCVyBueTlNoSbLS8k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>rA+J/cSp0pXqEtDqZgctXuELCd4cFcVJewG2gVjgavGiVdDy7h6kDLXMkGhLR7/nz1BqtSgwQZ9ikMYZW1cxsYOWx+/iAqwltJLhr9KBBx5C5U6jet5qTSAFUEgdPGRCfzBByQ1PnDqY5tKcUmh+Y24OcGksNJMOQVINUR9UlZU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>8nZ+fNtt/Q5+7bIamJ4NgK/Pdw7FYjhqWgIa1NldISV/dOiLuJo4KTTdVNTtBFc2tNJP4OfiSMtXMWVeU5R7RkuhOzTbAk4CZzXTUrMQsOoGGOdRlbMncOxAI0jpbzCeNLLph93H+/VfPGe14sVofwjSb1ueljXbPFdfkxHOcK0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>uidt5NF337yCedFUhzqt6jsrktMrKtfqnc1/tygwReTfUGXO7GscM02HwLxpImrST+V8+VsZRFjSTYf/GE7kBLpd7PmGzwtutRQYIEUkkmr6jJ2BE+RnTmvi2JO5J0pQNuQuIgcKj9s5/nADksn30PEx5yTcnb0YD9a8iEAogth6+KIXcTjezMMT2RF17xTQew0ZZcTvkC0Qw3Ukdth4GRQKe56UNwdzu3vSc3MZQaHS3aL0pf2uVwOIPk2ASZeGit5O1zOsZAwPJTSqULqUfAtvAYVJyIjiZNRuqlXA+Y2tjQpyo76CyGMxOOLltVqtY9qbpGKAMJPXsMCKiurGdQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>uDC8hbXjpAoAE0c0ZQSvulCzjpGZABjHECaldDr2uCbWWgp03wgskDQIupLS4IUBjUvuppJohIBPv/GiwKZD6cwtuzQ0eLs0Amiv2WbUoRKU+8eH/SBvSxVgXqJZPD0K7/pPBoXhjYXgPv4GL/1Hgg5EyzdjySKvqQs6T02M/I8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>udRlTikZ0hkAgmRyYxBJhq9JEN75p+a0ml+/58qfJocxMuJvZD+btu92PLmceJuBXbo7aOtdN7wFKMVmHpsiGTGK80v0l49VUCMhUpx7CQctoKVMlcEsQREbz6AzpE2ICboemCu8M9g15vgnl0G7KeA/9EgGmNy9/+g3gI/fQIs=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>l9FuWWGUnBiwYmBF353qMQDPFirpp1RzwxWWvw4+EZviQ8nwoWlK8sa2qZ2Y0yWDOOomOmzPVANHqV2VYa4Sy2BQJ/uf2QrH0o/yAUyrgLWuUjonu+mqxjg7GRd8CxWTB+qLkF0W3TKg1AVFvg9YyQhnS9uC8Vt93L0mJ8j534c=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>oJK+ip7SW6JRBVuN0BF/ZiHa8DMDnP30vl3VI7qNV9PRQAae0I+OhcjyqYBPezCwHSiI7QehLgYBzFlfg4q841x71MTVjV35VeOzC9dyDQdbUTs/1ASKyERAV6KkuyJ8voyeC+OWYWTALb9WlH/gBFPMY1nMq7NK93cowuIQqXU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>r5FTqr/juVe6X/jn2gkpEaAnYpwkhMR3ITwrVfPEewt55XEt4IW5QiltGHR+lckZUn5Haxtx/yP5VBXxDWF7xako3inBkWm8zpGURFOIphMzZkUgBX5hgyxZeeizHqpeVg1ZAe4EenGPfHwSs9+IeGsemuiiXish+QpVJQj/L0E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>s5dZuSyt/51Q8V94cel0YTBBKzbdDtTBE/ZqLcVac3HzxaQmqUK0R/uHlZcnOrVirjtg2S32mzQAjwTNe26lO0o50WaxOru1n18gHqURd3PxOplZ1MwvfbN+2N9CK1pUuThWdzFdPZnRJG9dCjsh0S6lB+/nTdQtdBAznBSRGr0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>z0QaVCP02V2s2eVL6vRSjUbqSn+fgKL2nFHhO/TSzLEBaAj24NlRSVGqPLKUCb1Fy6DQNVFSamDU6yxGEhyv2MkPx8nasYvDBPqR9l91xqt9pvCndwFxJrdGY0CSF2kVvjUezEDlGJ8an86P32/AlMFqW8BtrYpRJwIyVODAgaU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>7LtWOtZrZXqhPzdAZgxUGs3RVB8XhjNpckdZ9P9NSZdWkXqmcNUIYM96UTq6+E2L9gphLggVFFiQ71UrJ8/pgUhGWklC/GY87FAi5/leCGwF7G7nHp5mqAX5HlVqO2BRvWChsorlrArK3F3sOmbgsp3lVWqKhnL3h7VnjJon5s4tnG+bZSrzwUW2yTuY4XnChxa3/hC0P/BA2uLE/PxoOskTbb2om3gf0XN2JOXfVjbV70rIKEa+OPNqWEJpm/+kShKncXd/ZBHB6blLGth6XNIXrGnDYWSjyQ9boV4XHZf8FGV+mSAk8etLs09eWLFG20zIgpUmGf8bneZ8jReFdQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>vWP75OveXwFR5p2Oc5Setc1aOMFN3stiHs5R4CZkDxGhs/koc2w1KEGOASoYg2ZEs7GHEOadI1RcxkR2BFwdpatj9JNY3TGDQuVfAdCKJpEmQvLSuAGgBcdte+gViY5rOm99fA+l6cb4EluWVntYpd7MYvAfJJfyVAdc7K4Az+Kvr4TWl+mrCtythl6RM/PPltKnLBBGFiCjFM9lCArwIDXpf2GLf8Y33XSSRikFZG/qYl6cKxkafbhiqScvcBP/XQ/i1PQkppRjZEtHVHq9uI/ROTLsWVXpK0m+k5jIDFdB7T58SMR8JIju/gdHeJrBPwSpVj/a7w+3SxPELO8qfQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>q1ywauDwJapXVCBqs3yGQyX22WblrsPYEtwgve1+o/dUGrHPjc46igR/uj789b/kabr3dH/JLt2iAJHJi97b6f76uu//g+TJAXOG0X5coGogbsR1T/FmMV46ZyEICt+u4KeZbpM9nH8ihuE39uRhgNwy1GqB9HOv6KEGk2aJTOgiE/yAz1tzQ6Oz6YSWhgtqroDm6L5sHQ89G9/yvoxtpeVA4koLlTWy/63aJOGsbd5jMgPVajdX7ns3aOU254X+wPDokepddOF8cp1imZ76QiPZbWp0tUTpZ8BJhwngvpuwF10Xq5b4xPbgvQ5TAqTodufa3jjvrHvGz21JgE+xwQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>qm1/hlnqHs1Ct3TJQRxz3KRh/OA1XGv/P/kvjaDn/iygPOQAb3X1n0eW2+jHF5rc12xQ9/MpcRxad+Vb8yn3XS8IZOmtxj8zSHDmkHA9D6E1MEr5x4KdlTeexppjAvQk/X5vPzF2a3LqjHHLutZwkeAT/5i1FM0OXtKkQRrfnQYA7cJiW0NRAMAVFQiBKztLHjt30Ac0iYMphVIzGnArzZKa5rcVUJ4780yDpkKtMzk0+9pjmlDeQKqKZvZDba04tipQu96UElFFu7TVss3tliQboIeWQKcGP3+6evK4nJrdPqBwSsL7kM8p0dettKTAZpebhQY0s+zeLGizzEhsJQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                "<RSAKeyValue><Modulus>382B0PW51AYs4nGmjhuKRIzO3rIwjqQvtJWZVtvC6qiaqtvWhzLbl1eydkphFcKfHJ8uDnT+NsJKx8+bkAj5mbF1hfa7NTWhMa0zXL6oHkYpZeW0i+O2uvt27FrqkGtJuF6jTrSH4SZHBJdKye+onoTdRuOVIZKPy4bf1BKLjYUhChxVxFEzkYnLERDd4UYZhYmIdMGec8ZfKKNHkyPipUVQpju4BlAIqY714OGKHVsCqKpEHh1sg5oyE8LerL7GisMfEZ/pSVd1zPWV40D4zn49D2S4gI1Z+ANsze9PIHzufjpg/n/X5/kDkCUYufP48WmDsXKOXRc6a2Hb5l0qsQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>\r\n",                "<RSAKeyValue><Modulus>2e29DGe1VR/TsXt9FAgTDJ+hqUSrqcqd20pyNLOyTYfq4toJJmxvaTc2pqWq2MDeKsDs7iTZ4hhBEOzIUDc7r9zTwjuMUOPRYq+iloBo+H50ZYx/dcqeZGu0IghZCy/JU3ZlvfvSa68vr6SZ4OEQvSzS7dHhptrUcFQ7TGaIiqIgEpUQBXNDklUvWoIBv8yw6dia9+2k6UrJX0fDa98qUHDFRdk76CkF+lCNObt8XGshVfCA+QPdNEkcQkV4mhhs6gtwQDqgKUeUz3t4WraPmmz6bcPDjshHvtQuAVBTgune2lFNUCL3OIoodl5mOkeLMK/jyhR6w88ng0F1hkP9pQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>\r\n"
            ];
        }
    }
}
