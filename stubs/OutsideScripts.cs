// Stand-ins for the outside scripts the game uses: Unity's first-person scripts (CharacterMotor, with
// the fly mode this game gave it, MouseLook and FPSInputController), the Detonator explosion effect and
// the FractalTextureStaticAlpha texture effect. They do only the plain work that lets a person move and
// look around; effects are not drawn.
using System;
using UnityEngine;

public class CharacterMotor : MonoBehaviour {
    [Serializable]
    public class CharacterMotorMovement {
        public bool fly_mode;
    }

    public CharacterMotorMovement movement = new CharacterMotorMovement();
}

public class MouseLook : MonoBehaviour {
    public float sensitivityX = 15F;
    public float sensitivityY = 15F;

    float tilt;
    Quaternion original_rotation;

    void Start() {
        original_rotation = transform.localRotation;
    }

    // A root object turns about y; a child (a camera) tilts about x, within +-90 degrees.
    void Update() {
        if (transform.parent == null) {
            transform.localRotation = transform.localRotation * Quaternion.AngleAxis(Input.GetAxis("Mouse X") * sensitivityX, Vector3.up);
        } else {
            tilt = Mathf.Clamp(tilt - Input.GetAxis("Mouse Y") * sensitivityY, -90, 90);
            transform.localRotation = original_rotation * Quaternion.Euler(tilt, 0, 0);
        }
    }
}

public class FPSInputController : MonoBehaviour {
    const float SPEED = 5;

    // Walks level along the facing; in fly mode "Vertical" follows the view of the Camera child.
    void Update() {
        CharacterMotor motor = GetComponent<CharacterMotor>();
        Transform view = transform.Find("Camera");
        bool fly = motor != null && motor.movement.fly_mode && view != null;
        Vector3 forward = (fly ? view : transform).TransformDirection(Vector3.forward);
        if (!fly) {
            forward.y = 0;
            forward = forward.normalized;
        }
        Vector3 right = transform.TransformDirection(Vector3.right);
        transform.position += (forward * Input.GetAxis("Vertical") + right * Input.GetAxis("Horizontal")) * SPEED * Time.deltaTime;
    }
}

public class Detonator : MonoBehaviour {
    public void Explode() {
        Debug.Log("Detonator: explosion at " + transform.position);
    }
}

public class FractalTextureStaticAlpha : MonoBehaviour {
    public bool mark;
}
